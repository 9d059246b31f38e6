/*
 * Builds MFER files with TestEnv's Mwf and Wave helpers in the card folder and checks the whole
 * import. The card listing reads patient data from each file; the EP501 listing appears only when
 * an EP501.ini file exists; MferConverter turns a file into a recording whose channel files hold
 * the scaled samples. Little-endian files and the clean-up after a refused file are covered as
 * well.
 */
using System;
using System.IO;
using System.Linq;
using Alvefen.MferViewer.Data;
using Alvefen.MferViewer.Forms.Component;
using Alvefen.MferViewer.Mfer;
using Xunit;

namespace Alvefen.MferViewer.Tests
{
    public class DataLoadTests : TestEnv
    {
        [Fact]
        public void CardIsListedAndImportedAsARecording()
        {
            var file = Mwf("A_B_C_72.mwf", Wave(150));
            Mwf("EP_NONAME.mwf", Wave(10, 1), patient: "");

            var view = new DataLoadView();
            var rows = new SortableBindingList<DataLoadView.Row>();
            Call(view, "LoadData", Card, rows);
            // The row is found by its file name among everything listed in the card folder.
            var row = rows.Single(r => r.Filename == file);
            Assert.Equal("山田太郎", row.PatientName);
            Assert.Equal("P001", row.PatientID);
            Assert.Equal("2026/12/01 09:30", row.StartDate);
            Assert.False(row.EP501);

            var ep = new SortableBindingList<DataLoadView.Row>();
            Assert.False((bool)Call(view, "LoadEp501", Card, ep));
            // An empty EP501.ini is enough to switch the EP501 listing on.
            File.WriteAllText(Path.Combine(Card, "EP501.ini"), "");
            Assert.True((bool)Call(view, "LoadEp501", Card, ep));
            Assert.True(ep.All(r => r.EP501));
            // A file stored with an empty patient name is listed under the EP501 name.
            Assert.Equal("EP501", ep.Single(r => r.Filename.EndsWith("EP_NONAME.mwf")).PatientName);

            // Reads the heart rate from the fourth underscore-separated field, so A_B_C_72 gives
            // 72.
            var rule = new FileNameRule { HREnabled = true, HRIndex = 4, Splitter = '_' };
            MferConverter.Load(rule, row.SRC.Filename, row.PatientName);

            var inf = Inf.LoadAll().Single();
            Assert.Equal("山田太郎", inf.PatientName);
            Assert.Equal("P001", inf.PatientID);
            Assert.Equal(2, inf.ChCount);
            Assert.Equal(250, inf.Freq);
            Assert.Equal(new DateTime(2026, 12, 1, 9, 30, 0), inf.StartDate);
            // 150 seconds at 250 Hz end two and a half minutes after the start.
            Assert.Equal(new DateTime(2026, 12, 1, 9, 32, 30), inf.EndDate);
            Assert.True(inf.HREnabled);
            Assert.Equal(72, inf.HR);
            var ch0 = new WaveBinary(inf, 0);
            var ch1 = new WaveBinary(inf, 1);
            // 150 s at 250 Hz is 37,500 samples per channel.
            Assert.Equal(150 * 250, ch0.Length);
            // Samples 100 and 350 and the zero at 101 follow the pattern the Wave helper writes,
            // after scaling.
            Assert.Equal(1.0f, ch0.GetRawValue(100), 4);
            Assert.Equal(0.5f, ch1.GetRawValue(350), 4);
            Assert.Equal(0f, ch0.GetRawValue(101));
            // The recording folder keeps a byte-for-byte copy of the source file.
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(inf.Dir, "A_B_C_72.mwf")));
        }

        [Fact]
        public void LittleEndianFileReadsTheSameValues()
        {
            var samples = Wave(2);
            // A negative sample checks that the sign survives the little-endian read; it is scaled
            // by 0.005 like the others.
            samples[0][7] = -1234;
            var inf = MferConverter.Load(FileNameRule.GetDefault(), Mwf("le.mwf", samples, little: true), "x");
            var ch0 = new WaveBinary(inf, 0);
            Assert.Equal(-1234 * 0.005f, ch0.GetRawValue(7), 4);
            Assert.Equal(1.0f, ch0.GetRawValue(100), 4);
            // Two seconds of wave end two seconds after the start.
            Assert.Equal(new DateTime(2026, 12, 1, 9, 30, 2), inf.EndDate);
            Assert.False(inf.HREnabled);
        }

        [Fact]
        public void WaveShorterThanItsLayoutIsRefused()
        {
            // The WAV block is declared 2 bytes short of what 2 seconds of 2 channels at 250 Hz
            // and 2 bytes per sample need: 2,000 bytes.
            var file = Mwf("short.mwf", Wave(2), wavBytes: 2 * 250 * 2 * 2 - 2);
            Assert.Throws<InvalidDataException>(() => MferConverter.Load(FileNameRule.GetDefault(), file, "x"));
            // The folder the import had created is removed again.
            Assert.Empty(Directory.GetFileSystemEntries(DataDir));
        }
    }
}
