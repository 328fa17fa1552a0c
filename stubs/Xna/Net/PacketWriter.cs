// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net.PacketWriter: a BinaryWriter over its own growable buffer, plus the
// vector and quaternion writes the game uses. LocalNetworkGamer.SendData takes the buffer and empties the writer.
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream())
        {
        }

        public void Write(Vector3 value)
        {
            Write(value.X);
            Write(value.Y);
            Write(value.Z);
        }

        public void Write(Quaternion value)
        {
            Write(value.X);
            Write(value.Y);
            Write(value.Z);
            Write(value.W);
        }

        /// <summary>Hands back the bytes written so far and empties the writer (as XNA's SendData does).</summary>
        internal byte[] TakeBytes()
        {
            MemoryStream ms = (MemoryStream)BaseStream;
            byte[] bytes = ms.ToArray();
            ms.SetLength(0);
            ms.Position = 0;
            return bytes;
        }
    }
}
