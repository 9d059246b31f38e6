/*
 * Reads one channel's binary file of 4-byte floats on demand. It keeps a window of 900,000 samples
 * in memory and reloads it when a requested index falls outside. GetRawValue and GetData both turn
 * an absolute sample index into a position in the window by subtracting _seek_pos.
 */
using System;
using System.IO;

namespace Alvefen.MferViewer.Data
{
    class WaveBinary
    {
        readonly string _path;
        float[] _data;

        readonly long _length;
        internal long Length
        {
            get
            {
                return _length;
            }
        }

        readonly int _data_sz = 4; //Float

        /// <summary>
        /// -1 means no window is loaded yet; otherwise this is the index of the window's first
        /// sample.
        /// </summary>
        long _seek_pos = -1;

        readonly long _buffer_sz = 900000;

        internal WaveBinary(Inf inf, int ch)
        {
            _path = inf.BinaryFileName(ch);
            var info = new FileInfo(_path);
            _length = info.Length / _data_sz;
        }

        protected void LoadBinary(long startPos)
        {
            System.IO.FileStream stream = null;
            // Retries opening a file that is in use for about a second, then lets the error through.
            var tries = 0;
            while ( true )
            {
                try
                {
                    stream = new System.IO.FileStream(_path, FileMode.Open, FileAccess.Read);
                }
                catch (IOException) when (++tries < 10)
                {
                    System.Threading.Thread.Sleep(100);
                    continue;
                }
                break;
            }

            var pos = startPos;
            // Starts the window 225,000 samples before the request so that scrolling backwards
            // stays cached. For example, a request at 1,000,000 loads samples 775,000 through
            // 1,674,999.
            pos -= _buffer_sz / _data_sz;
            if ( pos < 0 ) pos = 0;
            stream.Position = pos * _data_sz;

            // Bytes past the end of the file stay zero, so those slots read as 0f.
            var bytes = new byte[_buffer_sz * _data_sz];
            stream.Read(bytes, 0, bytes.Length);

            _data = new float[_buffer_sz];

            var i = 0;
            while ( i < bytes.Length )
            {
                var v = BitConverter.ToSingle(bytes, i);
                _data[i / _data_sz] = v;
                i += _data_sz;
            }

            _seek_pos = pos;

            stream.Dispose();
        }

        internal float GetRawValue(long index)
        {
            if ( IsNotLoaded(index) )
            {
                LoadBinary(index);
            }

            var seekedIndex = index - _seek_pos;

            return _data[seekedIndex];
        }

        protected bool IsNotLoaded(long index)
        {
            if ( _seek_pos < 0 ) return true;
            if ( index < 0 || index >= _length )
            {
                return index < _seek_pos || index > _seek_pos + _buffer_sz - 1;
            }

            var start = _seek_pos;
            if ( start < 0 ) start = 0;
            var end = _seek_pos + _buffer_sz - 1;

            return index < start || index > end;
        }

        internal float[] GetData(long startIndex, long size)
        {
            // startIndex + size is one past the last requested sample, so the two checks cover the
            // whole span.
            if ( IsNotLoaded(startIndex) || IsNotLoaded(startIndex + size) )
            {
                LoadBinary(startIndex);
            }

            var endIndex = _length;
            var e = startIndex + size;
            // Trims the span at the end of the file. For example, with Length 1000, start 900 and
            // size 200, size becomes 100.
            if ( e > endIndex ) size -= (e - endIndex);

            var ret = new float[size];
            // A span longer than what the window holds after startIndex makes Array.Copy throw.
            Array.Copy(_data,
                startIndex - _seek_pos,
                ret, 0,
                size);
            return ret;
        }
    }
}
