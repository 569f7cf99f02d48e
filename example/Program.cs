// Does the host program's part: finds the plug-in by its ChipPlugin attribute, sets its settings,
// sends its packages, asks for its decode RAM table and reads the packages back.
using ChipCommon.Attributes;
using ChipCommon.Interfaces;
using Nova.DMLayer.Common.Data;
using Nova.DMLayer.Object;
using Nova.DMLayer.Object.Cabinet;
using Nova.DMLayer.Object.Led;
using Nova.PDLayer.Plugins.ChipCommon.Abstracts;
using Nova.SILayer.HardwareWrapper;
using PDLayer.Bin;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Example
{
    /// <summary>
    /// Runs the plug-in the way the host does, on the one shared receiver card, and prints what it
    /// sends and reads back.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The properties that Print shows for a chip. Names starting with Reg are printed as two
        /// hex digits.
        /// </summary>
        private static readonly string[] Settings =
        {
            "GhostEliminationEnhance", "GhostEliminationLevel", "Overheating", "Reg1", "Reg2", "Reg3", "Reg4", "RepeateDecodeEn", "ICSerialNumber"
        };

        public static int Main(string[] args)
        {
            // The plug-in reads and writes this same card instance, so setting it up here is what
            // the plug-in sees.
            ReceiverCard card = CommonConstValue.Instance.ReceiverCardInstance;
            // Scan type 32 stays unless a ScanType=n argument changes it. The plug-in's row timing
            // reads ModuleInfos[0], so this module has to be in the list before the RAM table is
            // asked for.
            var module = new ModuleInfo() { ScanType = 32 };
            card.ConstData.CabinetConstructionInfo.ModuleInfos.Add(module);

            // The plug-in DLL has to sit next to the program. First throws if no type in it has
            // the ChipPlugin attribute.
            Type chipType = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DecodeChip_MBI5988ND.dll"))
                .GetTypes().First(t => t.GetCustomAttribute<ChipPluginAttribute>() != null);
            var chip = (DecodeChip_CapabilityBase)Activator.CreateInstance(chipType);

            bool smart = false;
            byte[] readFile = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--smart")
                {
                    smart = true;
                    continue;
                }
                // If --read is the last argument it is not treated as a flag, so it falls through
                // to the setting lookup and the program exits with 2.
                if (args[i] == "--read" && i + 1 < args.Length)
                {
                    readFile = File.ReadAllBytes(args[++i]);
                    continue;
                }
                string[] pair = args[i].Split('=');
                string name = pair[0];
                // A pair with no '=' sets the value 0. Text starting with 0x is read as hex, so
                // "Reg1=0x4E" gives 78.
                long value = pair.Length < 2 ? 0 : pair[1].StartsWith("0x") ? Convert.ToInt64(pair[1].Substring(2), 16) : long.Parse(pair[1]);
                // The chip is tried first, then the card's decode parameters, then the module. A
                // name found on the chip is therefore never set on the other two, and ScanType=16
                // only reaches the module.
                if (!Set(chip, name, value) && !Set(card.ConstData.DecodeParamCBB, name, value) && !Set(module, name, value))
                {
                    Console.Error.WriteLine("No setting named {0}", name);
                    return 2;
                }
            }

            Console.WriteLine("Chip: {0}", chipType.GetCustomAttribute<ChipPluginAttribute>().ChipName);
            Print(chip);

            // 512 bytes that stand for the receiving card's parameter data; the card is not rebuilt.
            var cardData = new byte[512];
            foreach (var request in ((ICommunication2)chip).GetPackages<PackageRequest>())
            {
                Console.WriteLine("Package at 0x{0:X3}: {1}", request.Offset, BitConverter.ToString(request.DataFour));
                // Each request lands at its offset in the 512-byte image, which becomes the
                // read-back input when no --read file is given.
                request.DataFour.CopyTo(cardData, request.Offset);
            }
            foreach (var block in ((ICommunication2)chip).GetPackages<Block>())
            {
                Console.WriteLine("Block at 0x{0:X8}: {1}", block.Address, BitConverter.ToString(block.Data));
            }

            // The table is built into a 256-byte buffer. Table C and the addresses printed next
            // are the values this call leaves on the shared card.
            byte[] buffer = chip.GetDecodeRamTable(new byte[256], smart);
            var param = card.ConstData.DecodeParamCBB;
            Console.WriteLine("DecodeRamTableC ({0}): {1}", param.DecodeRamTableC.Length, new string(param.DecodeRamTableC));
            Console.WriteLine("ScanSwitchBaseAddr {0}, FirstScanSwitchBaseAddr {1}", param.ScanSwitchBaseAddr, param.FirstScanSwitchBaseAddr);
            Console.WriteLine("TimingConfigMode {0}, TimingComEn {1}, TimingTableMultiple {2}, DecodACfgPhase {3}",
                param.TimingConfigMode, param.TimingComEn, param.TimingTableMultiple, param.DecodACfgPhase);
            Console.WriteLine("RAM table: {0}", string.Concat(buffer.Select(b => b.ToString("X"))));

            // A new instance is used so that the settings printed below can only have come from
            // the card data, not from the values set above.
            var readBack = (DecodeChip_CapabilityBase)Activator.CreateInstance(chipType);
            var readParam = new CabinetConvertHelper.RecviverCardReadParam() { Address200Data = readFile ?? cardData };
            ((IConvertChipReadDataFromScanBoard)readBack).AnalysisChipRelatedData(readParam, ref card);
            Console.WriteLine("Read back:");
            Print(readBack);
            return 0;
        }

        /// <summary>
        /// Sets the public property of that name, the way the host's settings page binds it.
        /// </summary>
        private static bool Set(object target, string name, long value)
        {
            PropertyInfo property = target.GetType().GetProperty(name);
            if (property == null || !property.CanWrite)
            {
                return false;
            }
            // Convert.ChangeType turns the long into the property's type and throws when the value
            // does not fit, for example 0x1_0000_0000 for an int property.
            property.SetValue(target, Convert.ChangeType(value, property.PropertyType));
            return true;
        }

        private static void Print(object chip)
        {
            foreach (string name in Settings)
            {
                object value = chip.GetType().GetProperty(name).GetValue(chip);
                Console.WriteLine(name.StartsWith("Reg") ? "  {0} = 0x{1:X2}" : "  {0} = {1}", name, value);
            }
        }
    }
}
