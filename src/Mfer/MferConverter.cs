/*
 * Reads the file's header into a new Inf whose folder is a new GUID under the data folder. It then
 * walks the file's blocks of tag, size and value, hands each WAV block to MWaveReadWrite and skips
 * every other block by its size. The end time follows from the number of samples written; the
 * source file is then copied into the folder and the Inf saved. Any failure after the folder
 * exists deletes the whole folder and rethrows, so a refused file leaves nothing behind.
 */
using System;
using System.IO;
using Alvefen.MferViewer.Common;
using Alvefen.MferViewer.Data;

namespace Alvefen.MferViewer.Mfer
{
    /// <summary>
    /// Imports one .mwf as a new recording folder under the data folder: inf.xml, bin_00.. and a
    /// copy of the .mwf.
    /// </summary>
    class MferConverter : MferReader
    {
        internal static Inf Load(FileNameRule rule, string filename, string patientName)
        {
            var minf = new MferInfo();
            minf.Load(filename);

            var inf = new Inf
            {
                ChCount = minf.ChCount,
                Freq = (long)minf.Freq,
                PatientName = patientName,
                PatientID = minf.PatientID,
                StartDate = minf.Date,
                LoadDate = DateTime.Now,
                Dir = Path.Combine(Conf2.Load().DataDir, Guid.NewGuid().ToString("N")),
            };
            // The rule reads data from the file name into the Inf, such as the heart rate, before
            // anything is written.
            rule.SetFileInfo(inf, filename);
            Directory.CreateDirectory(inf.Dir);
            try
            {
                var rw = new MWaveReadWrite();
                rw.StartUp(inf, inf.ChCount);
                try
                {
                    using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                    {
                        while (fs.Position < fs.Length)
                        {
                            var tag = ReadTag(fs);
                            int size = ReadDataSize(fs);
                            if (tag == MferTag.WAV)
                            {
                                rw.ReadWrite(fs, minf, size);
                            }
                            else
                            {
                                fs.Seek(size, SeekOrigin.Current);
                            }
                        }
                    }
                    // The end time is the start plus the samples written at the recording's rate.
                    inf.EndDate = new SamplingRate(inf.Freq).SampletimeToDate(inf, rw.DataLength);
                }
                finally
                {
                    rw.Dispose();
                }
                File.Copy(filename, Path.Combine(inf.Dir, Path.GetFileName(filename)));
                inf.Save();
            }
            catch
            {
                Directory.Delete(inf.Dir, true);
                throw;
            }
            return inf;
        }
    }
}
