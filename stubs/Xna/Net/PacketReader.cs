// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net.PacketReader: a BinaryReader over one received packet (filled by
// LocalNetworkGamer.ReceiveData), plus the vector and quaternion reads and the Length/Position the game uses.
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    public class PacketReader : BinaryReader
    {
        public PacketReader() : base(new MemoryStream())
        {
        }

        public int Length
        {
            get { return (int)BaseStream.Length; }
        }

        public int Position
        {
            get { return (int)BaseStream.Position; }
        }

        public Vector3 ReadVector3()
        {
            float x = ReadSingle();
            float y = ReadSingle();
            float z = ReadSingle();
            return new Vector3(x, y, z);
        }

        public Quaternion ReadQuaternion()
        {
            float x = ReadSingle();
            float y = ReadSingle();
            float z = ReadSingle();
            float w = ReadSingle();
            return new Quaternion(x, y, z, w);
        }

        /// <summary>Replaces the reader's contents with one packet and rewinds it.</summary>
        internal void Fill(byte[] packet)
        {
            MemoryStream ms = (MemoryStream)BaseStream;
            ms.SetLength(0);
            ms.Write(packet, 0, packet.Length);
            ms.Position = 0;
        }
    }
}
