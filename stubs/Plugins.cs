// Stand-in for the host program's chip SDK: the base classes of a decode chip plug-in and the
// table helpers that build its decode RAM table.
using Nova.DMLayer.Common.Data;
using Nova.DMLayer.Object.ScanBoard;
using Nova.SampleFrameWork.UI.Wpf.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Nova.SampleFrameWork.UI.Wpf.Common
{
    public class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

namespace Nova.PDLayer.Plugins.ChipCommon.Abstracts
{
    public abstract class DecodeChip_CapabilityBase : NotificationObject
    {
        public int RepeateDecodeEn { get; set; }

        public int ICSerialNumber { get; set; }

        protected T GetPackage<T>(T package)
        {
            return package;
        }

        public abstract byte[] GetDecodeRamTable(byte[] ramtable = null, bool issmart = false);

        private DecodeParam DecodeParam
        {
            get { return CommonConstValue.Instance.ReceiverCardInstance.ConstData.DecodeParamCBB; }
        }

        /// <summary>
        /// Plain stand-in for the host's row-decoder timing: the last row of the scan is the
        /// first module's scan type less one.
        /// </summary>
        protected void InitDecode5958Param()
        {
            var construction = CommonConstValue.Instance.ReceiverCardInstance.ConstData.CabinetConstructionInfo;
            this.DecodeParam.RowCtrlEnd = construction.ModuleInfos[0].ScanType - 1;
        }

        /// <summary>
        /// Plain stand-in for the host's row-decoder timing: the scan switch table has one char a
        /// row for rows 0..lastRow, '1' from firstChangeRow to lastChangeRow and '0' elsewhere.
        /// </summary>
        protected void UpdateDecodeRamTable(int firstChangeRow, int lastChangeRow, int lastRow)
        {
            var table = new char[lastRow + 1];
            for (int row = 0; row <= lastRow; row++)
            {
                table[row] = (row >= firstChangeRow && row <= lastChangeRow) ? '1' : '0';
            }
            this.DecodeParam.DecodeRamTableA = table;
        }
    }
}

namespace Nova.PDLayer.Plugins.ChipCommon
{
    public static class CodeChipAbstract
    {
        /// <summary>
        /// Walks the table from position 0 and copies what it passes. Each (at, to, times) sends
        /// the walk on to position to right after position at is copied, the first times times.
        /// </summary>
        public static char[] ProcessArray(char[] table, List<Tuple<int, int, int>> jumps)
        {
            var taken = new int[jumps.Count];
            var result = new List<char>();
            int position = 0;
            while (position < table.Length)
            {
                result.Add(table[position]);
                int next = position + 1;
                for (int i = 0; i < jumps.Count; i++)
                {
                    if (jumps[i].Item1 == position && taken[i] < jumps[i].Item3)
                    {
                        taken[i]++;
                        next = jumps[i].Item2;
                        break;
                    }
                }
                position = next;
            }
            return result.ToArray();
        }

        /// <summary>
        /// Writes each char's hex-digit value as one byte: table C from 0, A from the even offset
        /// after C, B from the even offset after C and A together. A null table counts as empty,
        /// and a buffer too short is grown.
        /// </summary>
        public static void CopyArrayMerge(char[] tableC, char[] tableA, char[] tableB, ref byte[] ramtable)
        {
            tableC = tableC ?? new char[0];
            tableA = tableA ?? new char[0];
            tableB = tableB ?? new char[0];
            int offsetA = Even(tableC.Length);
            int offsetB = Even(tableC.Length + tableA.Length);
            int end = Math.Max(offsetA + tableA.Length, offsetB + tableB.Length);
            if (ramtable.Length < end)
            {
                Array.Resize(ref ramtable, end);
            }
            Copy(tableC, ramtable, 0);
            Copy(tableA, ramtable, offsetA);
            Copy(tableB, ramtable, offsetB);
        }

        private static int Even(int length)
        {
            return length % 2 == 0 ? length : length + 1;
        }

        private static void Copy(char[] table, byte[] ramtable, int offset)
        {
            for (int i = 0; i < table.Length; i++)
            {
                ramtable[offset + i] = Convert.ToByte(table[i].ToString(), 16);
            }
        }
    }
}
