/*
 * Builds register settings and a decode RAM table for the MBI5988ND driver chip. Four register
 * bytes hold the state that everything else reads. The three named settings edit bits of Reg1 and
 * Reg2, and each register setter rebuilds the RAM table string through UpdateCapability.
 * GetPackages writes the registers to scan-board offsets 0x18E, 0x60 and 0xD9, and
 * AnalysisChipRelatedData reads the same offsets back into the registers. GetDecodeRamTable
 * rebuilds the table and applies the repeat mode. It stores the result and timing settings on the
 * shared receiver card object and can merge them into a caller's buffer.
 */
using ChipCommon;
using ChipCommon.Attributes;
using ChipCommon.Interfaces;
using Common.Log;
using DecodeChip_MBI5988ND.Properties;
using Nova.DMLayer.Common.Data;
using Nova.DMLayer.Object;
using Nova.DMLayer.Object.Cabinet;
using Nova.DMLayer.Object.Led;
using Nova.DMLayer.Object.ScanBoard;
using Nova.PDLayer.Plugins.ChipCommon;
using Nova.PDLayer.Plugins.ChipCommon.Abstracts;
using Nova.SampleFrameWork.UI.Wpf.Common;
using Nova.SILayer.HardwareWrapper;
using PDLayer.Bin;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace DecodeChip_MBI5988ND
{
    /// <summary>
    /// Chip plugin whose registers and derived ramTable live on one instance, so register changes
    /// are seen by later package and RAM table requests.
    /// </summary>
    [ChipPlugin("MBI5988ND", "1", false, "1.0.0", "")]
    public class MBI5988ND : DecodeChip_CapabilityBase, ICommunication2, IConvertChipReadDataFromScanBoard
    {
        /// <summary>
        /// The default table is replaced whenever UpdateCapability runs.
        /// </summary>
        string ramTable = "02033330111111111111111111111111111111330333301111111111111111111111111111113046708";

        #region Mbi5988 Capability Params
        /// <summary>
        /// Shared receiver card object; GetDecodeRamTable writes its decode parameters and tables
        /// into ConstData.DecodeParamCBB here.
        /// </summary>
        private readonly ReceiverCard receiver = CommonConstValue.Instance.ReceiverCardInstance;

        private int ghostEliminationEnhance = 0;
        /// <summary>
        /// 消影增强
        /// </summary>
        public int GhostEliminationEnhance
        {
            get { return this.ghostEliminationEnhance; }
            set
            {
                // The field is assigned before Reg1 is written because the Reg1 setter calls
                // UpdateNormalUI, which sets this property again; with the field already equal,
                // that reentrant call does nothing.
                if (value != this.ghostEliminationEnhance)
                {
                    this.ghostEliminationEnhance = value;
                    this.RaisePropertyChanged("GhostEliminationEnhance");
                    // Bit 6 of Reg1 becomes 1 for any positive value and 0 otherwise.
                    this.Reg1 = ((byte)this.Reg1).SetBitsValue(6, 6, (byte)((value > 0) ? 1 : 0));
                }
            }
        }
        /// <summary>
        /// Default 3 agrees with the default Reg1 of 0x0A: its bits 3..1 are 101, which is 5, and 8
        /// - 5 = 3.
        /// </summary>
        private int ghostEliminationLevel = 3;
        /// <summary>
        /// 消影等级
        /// </summary>
        public int GhostEliminationLevel
        {
            get { return this.ghostEliminationLevel; }
            set
            {

                if (value != this.ghostEliminationLevel)
                {
                    this.ghostEliminationLevel = value;
                    this.RaisePropertyChanged("GhostEliminationLevel");
                    // Bits 3..1 store 8 minus the level, so level 1 writes 7 and level 8 writes 0;
                    // UpdateNormalUI reverses this with the same subtraction.
                    this.Reg1 = ((byte)this.Reg1).SetBitsValue(3, 1, (byte)(8 - value));
                }

            }
        }
        /// <summary>
        /// Default 1 agrees with bit 7 of the default Reg2 value 0x80.
        /// </summary>
        private int overheating = 1;
        /// <summary>
        /// 温度保护功能
        /// </summary>
        public int Overheating
        {
            get { return this.overheating; }
            set
            {
                if (value != this.overheating)
                {
                    this.overheating = value;
                    this.RaisePropertyChanged("Overheating");
                    // Bit 7 of Reg2 becomes 1 for any positive value and 0 otherwise.
                    this.Reg2 = ((byte)this.Reg2).SetBitsValue(7, 7, (byte)((value > 0) ? 1 : 0));
                }
            }
        }
        /// <summary>
        /// Default 0x0A has bit 6 clear, which agrees with ghostEliminationEnhance starting at 0.
        /// </summary>
        private int reg1 = 0x0A;
        public int Reg1
        {
            get { return this.reg1; }
            set
            {
                // Only a real change refreshes the named settings and rebuilds the table; this
                // check also ends the round trip through UpdateNormalUI and the ghost-elimination
                // setters.
                if (value != this.reg1)
                {
                    this.reg1 = value;
                    this.RaisePropertyChanged("Reg1");
                    this.UpdateNormalUI();
                    this.UpdateCapability();
                }
            }
        }
        private int reg2 = 0x80;
        public int Reg2
        {
            get { return this.reg2; }
            set
            {
                // No equality check here: every assignment, even of the same value, raises
                // PropertyChanged and rebuilds the table, and the Overheating setter's own check
                // is what ends the round trip through UpdateNormalUI.
                this.reg2 = value;
                this.RaisePropertyChanged("Reg2");
                this.UpdateNormalUI();
                this.UpdateCapability();
            }
        }
        private int reg3 = 0x00;
        public int Reg3
        {
            get { return this.reg3; }
            set
            {
                // Reg3 has no named setting, so a change only rebuilds the table.
                this.reg3 = value;
                this.RaisePropertyChanged("Reg3");
                this.UpdateCapability();
            }
        }
        private int reg4 = 0x50;
        public int Reg4
        {
            get { return this.reg4; }
            set
            {
                // Reg4 likewise only feeds the table rebuild and the 0x18E package.
                this.reg4 = value;
                this.RaisePropertyChanged("Reg4");
                this.UpdateCapability();
            }
        }
        public List<TSource> GetPackages<TSource>()
        {
            // Reg1, Reg3 and Reg4 fill three consecutive bytes at 0x18E, 0x18F and 0x190, the
            // offsets AnalysisChipRelatedData reads back.
            byte[] Addr18EData = new byte[] 
            { 
                (byte)this.Reg1, (byte)this.Reg3, (byte)this.Reg4 
            };
            byte[] Addr060Data = new byte[1] { (byte)this.Reg2 };

            // High nibble is 5 when repeat decoding is on, else 0; the low nibble carries
            // ICSerialNumber. Example: RepeateDecodeEn 1 and ICSerialNumber 3 give 0x53.
            byte[] AddrD9Data = new byte[]
            {
                 ((byte)0x00).SetBitsValue(7,4,(byte)(this.RepeateDecodeEn > 0 ? 0x5 : 0))
                .SetBitsValue(3,0,(byte)this.ICSerialNumber)
            };

            var packages = new List<TSource>();
            // TSource selects the transport form; any type other than PackageRequest or Block
            // yields an empty list.
            if (typeof(TSource) == typeof(PackageRequest))
            {
                packages.Add((TSource)(object)GetPackage<PackageRequest>(new PackageRequest()
                {
                    TagAddr = 0xA0,
                    DataFour = Addr18EData,
                    Offset = 0x18E,
                    SleepTime = 0
                }));
                packages.Add((TSource)(object)GetPackage<PackageRequest>(new PackageRequest()
                {
                    TagAddr = 0xA0,
                    DataFour = Addr060Data,
                    Offset = 0x60,
                    SleepTime = 0
                }));
                packages.Add((TSource)(object)GetPackage<PackageRequest>(new PackageRequest()
                {
                    TagAddr = 0xA0,
                    DataFour = AddrD9Data,
                    Offset = 0xD9,
                    SleepTime = 0
                }));
            }



            else if (typeof(TSource) == typeof(Block))
            {
                // Block addresses are 0x02000000 plus the same offsets used in the PackageRequest
                // branch.
                packages.Add((TSource)(object)GetPackage<Block>(SendPackage.GetBlock(Addr18EData, 0x0200018E, 0, 0, 0)));
                packages.Add((TSource)(object)GetPackage<Block>(SendPackage.GetBlock(Addr060Data, 0x02000060, 0, 0, 0)));
                packages.Add((TSource)(object)GetPackage<Block>(SendPackage.GetBlock(AddrD9Data, 0x020000D9, 0, 0, 0)));

            }
            return packages;
        }

        public void AnalysisChipRelatedData(CabinetConvertHelper.RecviverCardReadParam readScanBoardParam, ref ReceiverCard card)
        {
            // Needs at least 512 bytes, though the highest offset read is 0x190 (400); null or
            // short data leaves every register unchanged.
            if(readScanBoardParam == null || readScanBoardParam.Address200Data == null || readScanBoardParam.Address200Data.Length < 512)
            {
                return;
            }
            byte[] addr200 = readScanBoardParam.Address200Data;
            // Each assignment runs its setter, so the table is rebuilt several times here. Reg1 is
            // set before Reg2, so the UpdateNormalUI pass triggered by Reg1 reads the old Reg2 for
            // Overheating until the Reg2 line below.
            this.Reg1 = addr200[0x18E];
            this.Reg3 = addr200[0x18F];
            this.Reg4 = addr200[0x190];

            this.Reg2 = addr200[0x60];

            // Inverse of the 0xD9 byte built in GetPackages: only a high nibble of exactly 5 reads
            // as enabled.
            this.ICSerialNumber =addr200[0xD9] & 0x0F;
            this.RepeateDecodeEn = ((addr200[0xD9] >> 4) & 0x0F) == 0x05 ? 1 : 0;
        }

        /// <summary>
        /// Derives the named settings from register bits through their setters, which write back
        /// the same bits and so leave the registers unchanged.
        /// </summary>
        private void UpdateNormalUI()
        {                   
            GhostEliminationEnhance = ((byte)this.Reg1).GetBitsValue(6, 6);
            GhostEliminationLevel = 8 - ((byte)this.Reg1).GetBitsValue(3, 1);
            Overheating = ((byte)this.Reg2).GetBitsValue(7, 7);
        }
        /// <summary>
        /// Rebuilds ramTable from the fixed 83-entry baseTable and the current register bits,
        /// through the DecodeScanboardData extension.
        /// </summary>
        private void UpdateCapability()
        {
            var R1 = this.Reg1;
            var R2 = this.Reg2;
            var R3 = this.Reg3;
            var R4 = this.Reg4;
            
            byte[] baseTable = new byte[] {0x00, 0x02, 0x00, 0x03, 0x03, 0x03, 0x03, 0x00, 0x01, 0x01, 0x01, 0x01,
                                                 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 
                                                 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01,
                                                 0x01, 0x01, 0x03, 0x03, 0x00, 0x03, 0x03, 0x03, 0x03, 0x00, 0x01, 0x01,
                                                 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01,
                                                 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01,
                                                 0x01, 0x01, 0x01, 0x01,
                                                 0x03, 0x00, 0x04, 0x06, 0x07, 0x00, 0x08 };
            // Each tuple holds a baseTable index, the constant 2 and one register bit, most
            // significant first. Indices 8 to 39 take Reg2, Reg1, Reg2, Reg1 and 46 to 77 take
            // Reg4, Reg3, Reg4, Reg3, so each register appears twice. Example: Reg2 = 0x80 puts 1
            // at indices 8 and 24 and 0 at 9 to 15 and 25 to 31.
            var list = new List<Tuple<int, int, int>>
            {
                Tuple.Create<int, int, int>(8,2,  (R2 >> 7) & 1),
                Tuple.Create<int, int, int>(9,2,  (R2 >> 6) & 1),
                Tuple.Create<int, int, int>(10,2,  (R2 >> 5) & 1),
                Tuple.Create<int, int, int>(11,2,  (R2 >> 4) & 1),
                Tuple.Create<int, int, int>(12,2,  (R2 >> 3) & 1),
                Tuple.Create<int, int, int>(13,2,  (R2 >> 2) & 1),
                Tuple.Create<int, int, int>(14,2,  (R2 >> 1) & 1),
                Tuple.Create<int, int, int>(15,2,  (R2 >> 0) & 1),

                Tuple.Create<int, int, int>(16,2,  (R1 >> 7) & 1),
                Tuple.Create<int, int, int>(17,2,  (R1 >> 6) & 1),
                Tuple.Create<int, int, int>(18,2,  (R1 >> 5) & 1),
                Tuple.Create<int, int, int>(19,2,  (R1 >> 4) & 1),
                Tuple.Create<int, int, int>(20,2,  (R1 >> 3) & 1),
                Tuple.Create<int, int, int>(21,2,  (R1 >> 2) & 1),
                Tuple.Create<int, int, int>(22,2,  (R1 >> 1) & 1),
                Tuple.Create<int, int, int>(23,2,  (R1 >> 0) & 1),

                Tuple.Create<int, int, int>(24,2,  (R2 >> 7) & 1),
                Tuple.Create<int, int, int>(25,2,  (R2 >> 6) & 1),
                Tuple.Create<int, int, int>(26,2,  (R2 >> 5) & 1),
                Tuple.Create<int, int, int>(27,2,  (R2 >> 4) & 1),
                Tuple.Create<int, int, int>(28,2,  (R2 >> 3) & 1),
                Tuple.Create<int, int, int>(29,2,  (R2 >> 2) & 1),
                Tuple.Create<int, int, int>(30,2,  (R2 >> 1) & 1),
                Tuple.Create<int, int, int>(31,2,  (R2 >> 0) & 1),

                Tuple.Create<int, int, int>(32,2,  (R1 >> 7) & 1),
                Tuple.Create<int, int, int>(33,2,  (R1 >> 6) & 1),
                Tuple.Create<int, int, int>(34,2,  (R1 >> 5) & 1),
                Tuple.Create<int, int, int>(35,2,  (R1 >> 4) & 1),
                Tuple.Create<int, int, int>(36,2,  (R1 >> 3) & 1),
                Tuple.Create<int, int, int>(37,2,  (R1 >> 2) & 1),     
                Tuple.Create<int, int, int>(38,2,  (R1 >> 1) & 1),
                Tuple.Create<int, int, int>(39,2,  (R1 >> 0) & 1),

                Tuple.Create<int, int, int>(46,2,  (R4 >> 7) & 1),
                Tuple.Create<int, int, int>(47,2,  (R4 >> 6) & 1),
                Tuple.Create<int, int, int>(48,2,  (R4 >> 5) & 1),
                Tuple.Create<int, int, int>(49,2,  (R4 >> 4) & 1),
                Tuple.Create<int, int, int>(50,2,  (R4 >> 3) & 1),
                Tuple.Create<int, int, int>(51,2,  (R4 >> 2) & 1),     
                Tuple.Create<int, int, int>(52,2,  (R4 >> 1) & 1),
                Tuple.Create<int, int, int>(53,2,  (R4 >> 0) & 1),

                Tuple.Create<int, int, int>(54,2,  (R3 >> 7) & 1),
                Tuple.Create<int, int, int>(55,2,  (R3 >> 6) & 1),
                Tuple.Create<int, int, int>(56,2,  (R3 >> 5) & 1),
                Tuple.Create<int, int, int>(57,2,  (R3 >> 4) & 1),
                Tuple.Create<int, int, int>(58,2,  (R3 >> 3) & 1),
                Tuple.Create<int, int, int>(59,2,  (R3 >> 2) & 1),     
                Tuple.Create<int, int, int>(60,2,  (R3 >> 1) & 1),
                Tuple.Create<int, int, int>(61,2,  (R3 >> 0) & 1),

                Tuple.Create<int, int, int>(62,2,  (R4 >> 7) & 1),
                Tuple.Create<int, int, int>(63,2,  (R4 >> 6) & 1),
                Tuple.Create<int, int, int>(64,2,  (R4 >> 5) & 1),
                Tuple.Create<int, int, int>(65,2,  (R4 >> 4) & 1),
                Tuple.Create<int, int, int>(66,2,  (R4 >> 3) & 1),
                Tuple.Create<int, int, int>(67,2,  (R4 >> 2) & 1),     
                Tuple.Create<int, int, int>(68,2,  (R4 >> 1) & 1),
                Tuple.Create<int, int, int>(69,2,  (R4 >> 0) & 1),

                Tuple.Create<int, int, int>(70,2,  (R3 >> 7) & 1),
                Tuple.Create<int, int, int>(71,2,  (R3 >> 6) & 1),
                Tuple.Create<int, int, int>(72,2,  (R3 >> 5) & 1),
                Tuple.Create<int, int, int>(73,2,  (R3 >> 4) & 1),
                Tuple.Create<int, int, int>(74,2,  (R3 >> 3) & 1),
                Tuple.Create<int, int, int>(75,2,  (R3 >> 2) & 1),     
                Tuple.Create<int, int, int>(76,2,  (R3 >> 1) & 1),
                Tuple.Create<int, int, int>(77,2,  (R3 >> 0) & 1),
              
            };


            // The result replaces ramTable, which GetDecodeRamTable then edits further. For that
            // reason UpdateCapability has to run before ProcessArray.
            this.ramTable = baseTable.DecodeScanboardData(list);             
        }

        /// <summary>
        /// Produces the final decode table from ramTable and the repeat mode, stores it and its
        /// scan switch addresses on the receiver card, and merges it into a non-empty caller
        /// buffer.
        /// </summary>
        public override byte[] GetDecodeRamTable(byte[] ramtable = null, bool issmart = false)
        {
            // The smart path first loads the base class decode parameters and applies blank time
            // and row change settings from the receiver card.
            if (issmart)
            {
                this.InitDecode5958Param();
                //1st row - 1st row of line change 
                //2nd row - last row of line change 
                //3th row - last row of scan period
                this.UpdateDecodeRamTable(receiver.ConstData.DecodeParamCBB.BlankTime, receiver.ConstData.DecodeParamCBB.RowChangPointEndLabCbb, receiver.ConstData.DecodeParamCBB.RowCtrlEnd);
            }

            // Rebuilds ramTable so the edits below start from a table that matches the current
            // registers.
            this.UpdateCapability();
                
            receiver.ConstData.DecodeParamCBB.TimingConfigMode = 2;
            receiver.ConstData.DecodeParamCBB.TimingComEn = true;
            receiver.ConstData.DecodeParamCBB.TimingTableMultiple = 16;

            receiver.ConstData.DecodeParamCBB.DecodACfgPhase = 2;

            // With repeat decoding on, the IC serial number sets the mode; otherwise the first
            // module's scan type divided by 16 does, with integer division. Example: a scan type
            // whose numeric value is 32 gives mode 2.
            int repeatMode = RepeateDecodeEn > 0 ? this.ICSerialNumber : (int)receiver.ConstData.CabinetConstructionInfo.ModuleInfos[0].ScanType / 16;
            // Mode 1 uses the tuples (7,24,1) and (45,62,1); any other mode uses (23,8,mode-2) and
            // (61,46,mode-2), so mode 2 gives a third value of 0 and mode 4 gives 2.
            var valueList = new List<Tuple<int, int, int>>()
            {
                repeatMode == 1 ? new Tuple<int, int, int>(7 , 24,1) : new Tuple<int, int, int>(23,8, repeatMode - 2),
                repeatMode == 1 ? new Tuple<int, int, int>(45, 62,1) : new Tuple<int, int, int>(61,46, repeatMode - 2),              
            };
            // The three numbers are joined without separators, so the tuple (23,8,0) is logged as
            // 2380.
            LogHelper.WriteLog(new MsgInfo() { Caption = "Mbi5988ram表计算", Content = string.Format("{0}{1}{2}", valueList[0].Item1, valueList[0].Item2, valueList[0].Item3), ErrLevel = ErrLevel.Info });
            LogHelper.WriteLog(new MsgInfo() { Caption = "Mbi5988ram表计算", Content = string.Format("{0}{1}{2}", valueList[1].Item1, valueList[1].Item2, valueList[1].Item3), ErrLevel = ErrLevel.Info });
            var ramtabledef = CodeChipAbstract.ProcessArray(ramTable.ToCharArray(), valueList);

            // A copy is stored, so later changes to ramtabledef or the merged buffer do not reach
            // table C.
            receiver.ConstData.DecodeParamCBB.DecodeRamTableC = (char[])ramtabledef.Clone();
            //奇数情况 需要给扫描开关表做对齐
            receiver.ConstData.DecodeParamCBB.ScanSwitchBaseAddr = (uint)(ramtabledef.Length % 2 == 0 ? ramtabledef.Length : ramtabledef.Length + 1);
            // The scan switch address is table C's length rounded up to even, so 83 becomes 84.
            // The first scan switch address rounds table C plus table A the same way, with a null
            // table A counting as 0: 83 + 40 = 123 becomes 124.
            var tableALength = receiver.ConstData.DecodeParamCBB.DecodeRamTableA == null ? 0 : receiver.ConstData.DecodeParamCBB.DecodeRamTableA.Length;
            receiver.ConstData.DecodeParamCBB.FirstScanSwitchBaseAddr = (uint)((ramtabledef.Length + tableALength) % 2 == 0 ? ramtabledef.Length + tableALength : ramtabledef.Length + tableALength + 1);
            // A null or empty buffer is returned as passed, and the result is then reachable only
            // through DecodeRamTableC.
            if (ramtable != null && ramtable.Length > 0)
            {
                // Merges tables C, A and B into the caller's buffer through the ref parameter.
                CodeChipAbstract.CopyArrayMerge(ramtabledef,
                    receiver.ConstData.DecodeParamCBB.DecodeRamTableA,
                    receiver.ConstData.DecodeParamCBB.DecodeRamTableB, ref ramtable);
                return ramtable;
            }
            return ramtable;
        }
        #endregion Mbi5988 Capability Params      
    }
}
