/*
 * Converts MFER waveform samples into one binary file per channel, holding 4-byte floats. StartUp
 * must run first to open the per-channel output files. ReadWrite then reads a block of interleaved
 * 2-byte samples from a source stream, scales each one and appends it to its channel's file.
 * Dispose flushes and closes the files. DataLength reports how many samples each channel file
 * holds so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using Alvefen.MferViewer.Data;

namespace Alvefen.MferViewer.Mfer
{
    /// <summary>
    /// Write Mfer Wave data to BIN file
    /// </summary>
    class MWaveReadWrite
    {
        internal long DataLength
        {
            get
            {
                // Each written sample is a 4-byte float, so the first channel file's position
                // divided by 4 is the per-channel sample count; for example, 4000 bytes gives 1000
                // samples. First() throws when no files are open.
                return _fs_list.First().Position / 4;
            }
        }

        public void Dispose()
        {
            DisposeStream();
        }

        private void DisposeStream()
        {
            foreach (FileStream fs in _fs_list)
            {
                fs.Flush();
                fs.Dispose();
            }
            // Clearing the list lets a later StartUp open a fresh set of files.
            _fs_list.Clear();
        }

        List<FileStream> _fs_list = new List<FileStream>();

        internal void StartUp(Inf inf, int ch_count)
        {
            // The files are already open, so a repeated call keeps them rather than recreating
            // them.
            if (_fs_list.Count != 0)
            {
                return;
            }

            for (int i = 0; i < ch_count; i++)
            {
                // FileMode.Create truncates any existing file with that name, so each StartUp
                // begins its channel files empty.
                FileStream fs = new FileStream(inf.BinaryFileName(i), FileMode.Create, FileAccess.Write);
                _fs_list.Add(fs);
            }
        }

        /// <summary>
        /// read source file stream and write bin file
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="minf"></param>
        /// <param name="totalDataSz"></param>
        internal void ReadWrite(FileStream fs, MferInfo minf, int totalDataSz)
        {
            int loopCount = minf.SeqCntPerFrame;
            int samplesPerBlock = minf.SampleCntPerBlock;
            int channels = minf.ChCount;
            MferEndian endian = minf.Endian;
            float offset = minf.Offset;
            float deltaMVoltOfData = minf.MVoltPerData;

            if (totalDataSz < 0 || totalDataSz > fs.Length - fs.Position)
            {
                throw new InvalidDataException("Invalid MFER wave data size: " + totalDataSz);
            }
            // Channel k indexes _fs_list in the loop below, so the channel count may not exceed
            // the number of open files.
            if (channels > _fs_list.Count)
            {
                throw new InvalidDataException("Invalid MFER channel count: " + channels);
            }
            // The product is computed as a long so large counts cannot overflow int before the
            // comparison; each sample takes two bytes.
            if (loopCount > 0 && samplesPerBlock > 0 && channels > 0
                && (long)loopCount * samplesPerBlock * channels * 2 > totalDataSz)
            {
                throw new InvalidDataException("MFER wave data is shorter than its declared layout.");
            }

            byte[] dataBuf = new byte[totalDataSz];
            fs.Read(dataBuf, 0, dataBuf.Length);

            int dataOffset = 0;
            for (int i = 0; i < loopCount; i++)
            {
                for (int j = 0; j < samplesPerBlock; j++)
                {
                    for (int k = 0; k < channels; k++)
                    {
                        // Samples are interleaved by channel within each block. For example, raw
                        // 100 with offset 0 and 0.005 mV per unit is written as 0.5 to channel k's
                        // file.
                        float data = endian.GetShort(dataBuf, dataOffset, 2) + offset;
                        data *= deltaMVoltOfData;
                        dataOffset += 2;

                        FileStream fsForChannel = _fs_list[k];
                        byte[] bytesData = BitConverter.GetBytes(data);
                        fsForChannel.Write(bytesData, 0, bytesData.Length);
                    }
                }
            }
        }
    }
}
