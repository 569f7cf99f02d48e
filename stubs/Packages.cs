// Stand-in for the host program's chip SDK: the write packages that go to the receiving card.
namespace Nova.SILayer.HardwareWrapper
{
    public class PackageRequest
    {
        public byte TagAddr { get; set; }
        public byte[] DataFour { get; set; }
        public int Offset { get; set; }
        public int SleepTime { get; set; }
    }
}

namespace PDLayer.Bin
{
    public class Block
    {
        public uint Address { get; set; }
        public byte[] Data { get; set; }
    }

    public static class SendPackage
    {
        /// <summary>
        /// The last three arguments, the card's place in the chain, are not used: the stand-in
        /// has one card.
        /// </summary>
        public static Block GetBlock(byte[] data, uint address, int port, int card, int chain)
        {
            return new Block() { Address = address, Data = data };
        }
    }
}
