// Stand-in for the host program's chip SDK and the receiving card: the one shared card and the
// parameters that the decode chip plug-ins read and set on it.
using Nova.DMLayer.Object;
using Nova.DMLayer.Object.Cabinet;
using Nova.DMLayer.Object.Led;
using Nova.DMLayer.Object.ScanBoard;
using System.Collections.Generic;

namespace Nova.DMLayer.Common.Data
{
    public class CommonConstValue
    {
        public static readonly CommonConstValue Instance = new CommonConstValue();

        /// <summary>
        /// The one receiver card that the host and every plug-in share.
        /// </summary>
        public ReceiverCard ReceiverCardInstance { get; } = new ReceiverCard();
    }
}

namespace Nova.DMLayer.Object
{
    public class ReceiverCard
    {
        public ConstData ConstData { get; } = new ConstData();
    }
}

namespace Nova.DMLayer.Object.ScanBoard
{
    public class ConstData
    {
        public DecodeParam DecodeParamCBB { get; } = new DecodeParam();
        public CabinetConstructionInfo CabinetConstructionInfo { get; } = new CabinetConstructionInfo();
    }

    public class DecodeParam
    {
        public int BlankTime { get; set; }
        public int RowChangPointEndLabCbb { get; set; }
        public int RowCtrlEnd { get; set; }
        public int TimingConfigMode { get; set; }
        public bool TimingComEn { get; set; }
        public int TimingTableMultiple { get; set; }
        public int DecodACfgPhase { get; set; }
        public char[] DecodeRamTableA { get; set; }
        public char[] DecodeRamTableB { get; set; }
        public char[] DecodeRamTableC { get; set; }
        public uint ScanSwitchBaseAddr { get; set; }
        public uint FirstScanSwitchBaseAddr { get; set; }
    }
}

namespace Nova.DMLayer.Object.Cabinet
{
    public class CabinetConvertHelper
    {
        public class RecviverCardReadParam
        {
            /// <summary>
            /// The card's 512 bytes of parameter data.
            /// </summary>
            public byte[] Address200Data { get; set; }
        }
    }

    public class CabinetConstructionInfo
    {
        /// <summary>
        /// Filled by the host.
        /// </summary>
        public List<ModuleInfo> ModuleInfos { get; } = new List<ModuleInfo>();
    }
}

namespace Nova.DMLayer.Object.Led
{
    public class ModuleInfo
    {
        public int ScanType { get; set; }
    }
}
