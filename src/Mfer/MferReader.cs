/*
 * Reads the tag byte and the variable-length size that open each MFER record, for MferInfo's
 * header loop.
 */
using System.IO;

namespace Alvefen.MferViewer.Mfer
{
    class MferReader
    {

        protected static MferTag ReadTag(FileStream fs)
        {
            return (MferTag)(byte)fs.ReadByte();
        }

        /// <summary>
        /// Below 0x80 the byte is the length itself; otherwise its low 7 bits count the big-endian
        /// length bytes that follow, so 0x82 0x01 0x00 is 256.
        /// </summary>
        protected static int ReadDataSize(FileStream fs)
        {
            int len = fs.ReadByte();
            if ((len & 0x80) == 0)
            {
                return len;
            }
            int byteSize = (len & 0x7f);
            byte[] sizeBuf = new byte[byteSize];
            fs.Read(sizeBuf, 0, byteSize);
            len = 0;
            for (int i = 0; i < byteSize; i++)
            {
                len <<= 8;
                len |= sizeBuf[i];
            }
            return len;
        }
    }
}
