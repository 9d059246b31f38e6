/*
 * Adds MemoryStream helpers that append a whole byte array, or a string encoded with a chosen
 * encoding, at the current position.
 */
using System.Text;
using System.IO;

namespace Alvefen.MferViewer.IO
{
    static class MemStreamExtension
    {
        internal static void Write(this MemoryStream m, byte[] data)
        {
            m.Write(data, 0, data.Length);
        }

        internal static void Write(this MemoryStream mems, string text, Encoding enc)
        {
            byte[] data = enc.GetBytes(text);
            mems.Write(data);
        }
    }
}
