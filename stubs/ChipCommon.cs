// Stand-in for the host program's chip SDK: bit helpers, the plug-in attribute and the chip interfaces.
using Nova.DMLayer.Object;
using Nova.DMLayer.Object.Cabinet;
using System;
using System.Collections.Generic;
using System.Text;

namespace ChipCommon
{
    public static class ByteExtensions
    {
        /// <summary>
        /// Clears bits high..low and ORs in bits shifted to low. The bits are not cut to the
        /// field's width.
        /// </summary>
        public static byte SetBitsValue(this byte value, int high, int low, byte bits)
        {
            int mask = ((1 << (high - low + 1)) - 1) << low;
            return (byte)((value & ~mask) | (bits << low));
        }

        public static byte GetBitsValue(this byte value, int high, int low)
        {
            return (byte)((value >> low) & ((1 << (high - low + 1)) - 1));
        }

        /// <summary>
        /// Puts each code whose bit is 1 at its position in a copy of the table, and returns the
        /// table with one hex digit a byte.
        /// </summary>
        public static string DecodeScanboardData(this byte[] table, List<Tuple<int, int, int>> bits)
        {
            byte[] copy = (byte[])table.Clone();
            foreach (var bit in bits)
            {
                if (bit.Item3 == 1)
                {
                    copy[bit.Item1] = (byte)bit.Item2;
                }
            }
            var text = new StringBuilder();
            foreach (byte b in copy)
            {
                text.Append(b.ToString("X"));
            }
            return text.ToString();
        }
    }
}

namespace ChipCommon.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ChipPluginAttribute : Attribute
    {
        public ChipPluginAttribute(string chipName, string id, bool flag, string version, string note)
        {
            this.ChipName = chipName;
        }

        /// <summary>
        /// The host finds the plug-in of a chip by this name.
        /// </summary>
        public string ChipName { get; private set; }
    }
}

namespace ChipCommon.Interfaces
{
    public interface ICommunication2
    {
        List<TSource> GetPackages<TSource>();
    }

    public interface IConvertChipReadDataFromScanBoard
    {
        void AnalysisChipRelatedData(CabinetConvertHelper.RecviverCardReadParam readScanBoardParam, ref ReceiverCard card);
    }
}
