/*
 * Checks the PDF export from the recording list and the PDF writer itself. The export refuses the
 * whole selection while any recording lacks a patient ID and writes nothing; once all have one, it
 * writes one PDF per recording into the configured output folder, named from the ID, an
 * eight-digit hex code, the date and fixed text. The writer test reads the file's cross-reference
 * table and checks that every offset lands on the object it names.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Alvefen.MferViewer.Common;
using Alvefen.MferViewer.Data;
using Alvefen.MferViewer.Drawing;
using Alvefen.MferViewer.Forms.Component;
using Xunit;

namespace Alvefen.MferViewer.Tests
{
    public class ExportTests : TestEnv
    {
        [Fact]
        public void ExportWritesOnePdfPerRecordingOnceEachHasAnID()
        {
            var outDir = Path.Combine(Card, "out");
            Directory.CreateDirectory(outDir);
            var conf = Conf2.Load();
            // External.Rsbase and OutputDir turn the export on and point it at outDir.
            conf.External.Rsbase = true;
            conf.External.OutputDir = outDir;
            conf.Save();
            var a = Import("a.mwf", 150, 2, id: "");
            Import("b.mwf", 60, 1, id: "B1");
            DataListView view;
            var dlg = DataListTests.OpenList(out view);
            view.SetSelectedAll(true);

            Assert.Equal(new[] { "患者IDが設定されていません。" }, Answering(() => Call(dlg, "ExportPDF")));
            Assert.Empty(Directory.GetFiles(outDir));

            a.PatientID = "A1";
            a.Save();
            // The rows are read from disk again so the saved ID shows, and the selection is set
            // again after the reload.
            view.InitDatas();
            view.SetSelectedAll(true);
            Assert.Equal(new[] { "エクスポートしました。" }, Answering(() => Call(dlg, "ExportPDF")));

            var infs = Inf.LoadAll();
            Assert.Equal(2, Directory.GetFiles(outDir).Length);
            foreach (var inf in infs)
            {
                // The hex part differs per file, so the name is matched by pattern.
                Assert.Matches("^" + inf.PatientID + "~[0-9a-f]{8}~2026_12_01~心電図\\(NEX\\)~RSB\\.pdf$", Path.GetFileName(inf.ExprotedPDFPath));
                var pdf = File.ReadAllText(inf.ExprotedPDFPath, Encoding.ASCII);
                Assert.StartsWith("%PDF-1.2\n", pdf);
                // The page count in the PDF must equal the pages WaveDrawer lays out for the same
                // recording.
                Assert.Contains("/Count " + new WaveDrawer(inf).PageCnt + "\n", pdf);
            }
        }

        [Fact]
        public void PdfCrossReferencePointsAtEachObject()
        {
            var jpgs = new List<string>();
            // Two small JPEGs of different colours give two pages.
            foreach (var color in new[] { Color.Red, Color.Blue })
            {
                var file = Path.Combine(Card, color.Name + ".jpg");
                using (var bmp = new Bitmap(40, 30))
                using (var g = Graphics.FromImage(bmp))
                {
                    g.Clear(color);
                    bmp.Save(file, ImageFormat.Jpeg);
                }
                jpgs.Add(file);
            }
            var path = Path.Combine(Card, "t.pdf");
            new PDF().JPGtoPDF(jpgs, path);

            // ISO-8859-1 maps each byte to one char, so positions in text are byte offsets, as the
            // xref table uses.
            var text = Encoding.GetEncoding("ISO-8859-1").GetString(File.ReadAllBytes(path));
            Assert.StartsWith("%PDF-1.2\n", text);
            Assert.EndsWith("%%EOF\n", text);
            int xref = int.Parse(Regex.Match(text, @"startxref\n(\d+)\n").Groups[1].Value);
            // Eleven entries: the free entry 0, then objects 1 to 10 for two pages.
            Assert.StartsWith("xref\n0 11\n0000000000 65535 f \n", text.Substring(xref));
            var entries = Regex.Matches(text.Substring(xref), @"(\d{10}) 00000 n \n").Cast<Match>().ToList();
            Assert.Equal(10, entries.Count);
            for (int i = 0; i < entries.Count; i++)
            {
                // Each in-use offset must point at the start of its own object, numbered in order.
                Assert.StartsWith((i + 1) + " 0 obj\n", text.Substring(int.Parse(entries[i].Groups[1].Value)));
            }
            Assert.Contains("trailer\n<<\n/Size 11\n", text);
            // Object 5 keeps its stream length in object 6 as an indirect reference; that number
            // must equal the length of the text between stream and endstream.
            var length = Regex.Match(text, @"5 0 obj\n<< /Length 6 0 R >>\nstream\n(.*?)endstream", RegexOptions.Singleline);
            Assert.True(length.Success);
            Assert.Contains("6 0 obj\n" + length.Groups[1].Length + "\n", text);
        }
    }
}
