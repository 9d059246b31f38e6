namespace Alvefen.MferViewer.Mfer
{
    /// <summary>
    /// Byte order of an MFER file's numbers, as its BLE tag gives it: 0 big endian (the default), 1
    /// little endian.
    /// </summary>
    class MferEndian
    {
        bool _little;

        internal void SetEndian(int endian)
        {
            _little = endian == 1;
        }

        /// <summary>
        /// Reads len bytes at offset as a signed 16-bit value.
        /// </summary>
        internal short GetShort(byte[] data, int offset, int len)
        {
            return (short)GetInt(data, offset, len);
        }

        /// <summary>
        /// Reads 1 to 4 bytes at offset in this byte order.
        /// </summary>
        internal int GetInt(byte[] data, int offset, int len)
        {
            int ret = 0;
            for (int i = 0; i < len; i++)
            {
                int b = data[offset + (_little ? len - 1 - i : i)];
                ret = (ret << 8) | b;
            }
            return ret;
        }

        public override string ToString()
        {
            return _little ? "LittleEndian" : "BigEndian";
        }
    }
}
