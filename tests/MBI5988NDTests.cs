/*
 * Checks the MBI5988ND plug-in against the shared receiver card: option and register properties
 * that update each other, the write packages and their block addresses, reading packages back from
 * a 512-byte card image, and the decode RAM table it writes into DecodeParamCBB. Every test gets
 * its chip from Chip(), which first resets the card's module list. The table test also sets the
 * shared decode parameters to a known state before it starts.
 */
using Nova.DMLayer.Common.Data;
using Nova.DMLayer.Object;
using Nova.DMLayer.Object.Cabinet;
using Nova.DMLayer.Object.Led;
using Nova.SILayer.HardwareWrapper;
using PDLayer.Bin;
using System.Collections.Generic;
using System.Linq;
using Xunit;

// The tests share the one receiver card, so they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DecodeChip_MBI5988ND.Tests
{
    public class MBI5988NDTests
    {
        /// <summary>
        /// This is the same card that the plug-in reads through CommonConstValue, so anything one
        /// test leaves on it is seen by the next.
        /// </summary>
        private static readonly ReceiverCard Card = CommonConstValue.Instance.ReceiverCardInstance;

        /// <summary>
        /// Gives the shared card one module of the scan type, as the host does, and a new chip.
        /// </summary>
        private static MBI5988ND Chip(int scanType = 32)
        {
            // The list is cleared first so that ModuleInfos[0], the module the plug-in's row
            // timing reads, has this test's scan type and not one left by an earlier test.
            var modules = Card.ConstData.CabinetConstructionInfo.ModuleInfos;
            modules.Clear();
            modules.Add(new ModuleInfo() { ScanType = scanType });
            return new MBI5988ND();
        }

        [Fact]
        public void OptionsWriteTheRegisters()
        {
            var chip = Chip();
            var changed = new List<string>();
            chip.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            // A new chip starts with Reg1 at 0x0A, so turning this option on sets bit 6 and gives
            // 0x4A.
            chip.GhostEliminationEnhance = 1;
            Assert.Equal(0x4A, chip.Reg1);
            chip.GhostEliminationLevel = 7;
            Assert.Equal(0x42, chip.Reg1);
            chip.Overheating = 0;
            Assert.Equal(0x00, chip.Reg2);
            // Setting an option must also raise PropertyChanged for the register it writes, so a
            // view bound to Reg1 refreshes.
            Assert.Contains("Reg1", changed);
        }

        [Fact]
        public void RegistersRefreshTheOptions()
        {
            var chip = Chip();
            chip.Reg1 = 0x4E;
            chip.Reg2 = 0x00;

            // Only the registers are written here, so these three values can only come from the
            // chip reading its options back out of Reg1 and Reg2.
            Assert.Equal(1, chip.GhostEliminationEnhance);
            Assert.Equal(1, chip.GhostEliminationLevel);
            Assert.Equal(0, chip.Overheating);
        }

        [Fact]
        public void PackagesCarryTheRegisters()
        {
            var chip = Chip();
            chip.Reg3 = 0x12;
            chip.RepeateDecodeEn = 1;
            chip.ICSerialNumber = 3;

            var requests = chip.GetPackages<PackageRequest>();
            Assert.All(requests, r => Assert.Equal(0xA0, r.TagAddr));
            // Reg1, Reg3 and Reg4 travel together at 0x18E, in that order, while Reg2 is sent
            // alone at 0x60. The byte at 0xD9 carries RepeateDecodeEn and ICSerialNumber.
            Assert.Equal(new[] { 0x18E, 0x60, 0xD9 }, requests.Select(r => r.Offset));
            Assert.Equal(new byte[] { 0x0A, 0x12, 0x50 }, requests[0].DataFour);
            Assert.Equal(new byte[] { 0x80 }, requests[1].DataFour);
            Assert.Equal(new byte[] { 0x53 }, requests[2].DataFour);

            var blocks = chip.GetPackages<Block>();
            // Each block address is 0x02000000 plus the request's offset, for example 0x18E
            // becomes 0x0200018E.
            Assert.Equal(new uint[] { 0x0200018E, 0x02000060, 0x020000D9 }, blocks.Select(b => b.Address));
            Assert.Equal(requests.Select(r => r.DataFour), blocks.Select(b => b.Data));

            // A package type the chip does not build gives an empty list, not an exception.
            Assert.Empty(chip.GetPackages<string>());
        }

        [Fact]
        public void ReadBackGivesTheWrittenSettings()
        {
            var sent = Chip();
            sent.Reg1 = 0x4E;
            sent.Reg2 = 0x00;
            sent.Reg3 = 0x12;
            sent.Reg4 = 0x34;
            sent.RepeateDecodeEn = 1;
            sent.ICSerialNumber = 3;
            var data = new byte[512];
            foreach (var request in sent.GetPackages<PackageRequest>())
            {
                request.DataFour.CopyTo(data, request.Offset);
            }

            var card = Card;
            var read = Chip();
            read.AnalysisChipRelatedData(new CabinetConvertHelper.RecviverCardReadParam() { Address200Data = data }, ref card);
            Assert.Equal(new[] { 0x4E, 0x00, 0x12, 0x34, 1, 1, 0, 3, 1 },
                new[] { read.Reg1, read.Reg2, read.Reg3, read.Reg4, read.GhostEliminationEnhance, read.GhostEliminationLevel, read.Overheating, read.ICSerialNumber, read.RepeateDecodeEn });

            // Changing only this byte turns RepeateDecodeEn off but keeps ICSerialNumber at 3, so
            // the two fields are read separately from the same byte.
            data[0xD9] = 0x63;
            read.AnalysisChipRelatedData(new CabinetConvertHelper.RecviverCardReadParam() { Address200Data = data }, ref card);
            Assert.Equal(0, read.RepeateDecodeEn);
            Assert.Equal(3, read.ICSerialNumber);

            var unchanged = Chip();
            // A null parameter, a null array or an image one byte short of 512 must each leave
            // every setting at a new chip's defaults.
            unchanged.AnalysisChipRelatedData(null, ref card);
            unchanged.AnalysisChipRelatedData(new CabinetConvertHelper.RecviverCardReadParam(), ref card);
            unchanged.AnalysisChipRelatedData(new CabinetConvertHelper.RecviverCardReadParam() { Address200Data = data.Take(511).ToArray() }, ref card);
            Assert.Equal(new[] { 0x0A, 0x80, 0x00, 0x50, 0, 3, 1, 0, 0 },
                new[] { unchanged.Reg1, unchanged.Reg2, unchanged.Reg3, unchanged.Reg4, unchanged.GhostEliminationEnhance, unchanged.GhostEliminationLevel, unchanged.Overheating, unchanged.ICSerialNumber, unchanged.RepeateDecodeEn });
        }

        [Fact]
        public void RamTableFollowsRegistersAndScanType()
        {
            var param = Card.ConstData.DecodeParamCBB;
            param.TimingConfigMode = 0;
            param.TimingComEn = false;
            param.TimingTableMultiple = 0;
            param.DecodACfgPhase = 0;
            // These fields are reset so that the values asserted below can only have been set by
            // GetDecodeRamTable and not by an earlier test.
            param.DecodeRamTableA = null;

            // With no buffer the call returns null but still writes table C and the timing fields
            // on the card.
            Assert.Null(Chip(32).GetDecodeRamTable());
            string table = new string(param.DecodeRamTableC);
            Assert.Equal(83, table.Length);
            Assert.Equal("21111111", table.Substring(8, 8));
            // Table C is 83 chars and the base address is 83 rounded up to the next even number,
            // 84, which is where CopyArrayMerge puts table A.
            Assert.Equal(84u, param.ScanSwitchBaseAddr);
            Assert.Equal(new object[] { 2, true, 16, 2 },
                new object[] { param.TimingConfigMode, param.TimingComEn, param.TimingTableMultiple, param.DecodACfgPhase });

            Chip(16).GetDecodeRamTable();
            Assert.Equal(51, param.DecodeRamTableC.Length);
            Chip(64).GetDecodeRamTable();
            // The lengths 51, 83 and 147 for scan types 16, 32 and 64 grow by 32 for each 16 rows
            // of scan.
            Assert.Equal(147, param.DecodeRamTableC.Length);

            var repeat = Chip(32);
            repeat.RepeateDecodeEn = 1;
            repeat.ICSerialNumber = 1;
            repeat.GetDecodeRamTable();
            // With repeated decode on and serial number 1, a scan type of 32 gives the same
            // 51-char table as scan type 16.
            Assert.Equal(51, param.DecodeRamTableC.Length);

            var buffer = new byte[256];
            // A buffer that is passed in is filled in place and returned, and its first 83 bytes
            // hold table C's hex digits.
            Assert.Same(buffer, Chip(32).GetDecodeRamTable(buffer));
            Assert.Equal(param.DecodeRamTableC.Select(c => (byte)System.Convert.ToInt32(c.ToString(), 16)), buffer.Take(83));

            param.BlankTime = 2;
            param.RowChangPointEndLabCbb = 5;
            Chip(32).GetDecodeRamTable(null, true);
            // In smart mode table A has one char for each of the 32 rows, with '1' only on rows 2
            // through 5, the BlankTime and RowChangPointEndLabCbb set just above.
            Assert.Equal("00111100000000000000000000000000", new string(param.DecodeRamTableA));
            Assert.True(param.FirstScanSwitchBaseAddr >= param.ScanSwitchBaseAddr + param.DecodeRamTableA.Length);
        }
    }
}
