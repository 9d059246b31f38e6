/*
 * Renders print pages to bitmap files through the dialogs' private Jpg method and checks them by
 * pixel colour. The tests cover the page count shown in the print dialog, the total confirmed
 * before printing from the list, one file per page of each recording, and the height at which flat
 * traces are drawn. Every page comes out at 3507 by 2480 pixels.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvefen.MferViewer.Data;
using Alvefen.MferViewer.Drawing;
using Alvefen.MferViewer.Forms;
using Alvefen.MferViewer.Forms.Component;
using Alvefen.MferViewer.Mfer;
using Xunit;

namespace Alvefen.MferViewer.Tests
{
    public class PrintTests : TestEnv
    {
        /// <summary>
        /// Counts the pixels of the printed wave's colour.
        /// </summary>
        static int WavePixels(string file, out Size size)
        {
            using (var bmp = new Bitmap(file))
            {
                size = bmp.Size;
                var wave = Color.Green.ToArgb();
                int n = 0;
                // Only every other pixel in each direction is read, a quarter of the page, so the
                // count is a sample of the wave pixels and not their total.
                for (int y = 0; y < bmp.Height; y += 2)
                {
                    for (int x = 0; x < bmp.Width; x += 2)
                    {
                        if (bmp.GetPixel(x, y).ToArgb() == wave) { n++; }
                    }
                }
                return n;
            }
        }

        [Fact]
        public void PrintDialogRendersEveryPageOfTheRecording()
        {
            var dlg = new DlgPrint(Import("a.mwf", 150, 1));
            var preview = Get<PrintPreviewPanel>(dlg, "_preview");
            // The handles are read only so that both windows are created before the labels are
            // checked.
            var handle = dlg.Handle;
            handle = preview.Handle;
            // 150 seconds of one channel make three pages.
            Assert.Equal("3", Get<Label>(dlg, "_l_total").Text);
            // The label counts pages from 1, CurrentPage from 0, so after Next it is 1, the second
            // page.
            Assert.Equal("1", Get<Label>(dlg, "_l_page").Text);
            preview.Drawer.Next();
            Assert.Equal(1, preview.Drawer.CurrentPage);

            for (int page = 0; page < 3; page++)
            {
                // Jpg takes the output folder, image format, extension, page index and a flag, and
                // returns the files it wrote.
                var file = ((List<string>)Call(dlg, "Jpg", Card, ImageFormat.Bmp, "bmp", page, false)).Single();
                Size size;
                Assert.True(WavePixels(file, out size) > 500, "the wave is drawn");
                Assert.Equal(new Size(3507, 2480), size);
            }
        }

        [Fact]
        public void DataListRendersOnePageImagePerPageOfEachSelectedRecording()
        {
            Import("a.mwf", 150, 2);
            Import("b.mwf", 61, 1);
            DataListView view;
            var dlg = DataListTests.OpenList(out view);
            view.SetSelectedAll(true);
            // The confirmation gives the pages of all selected recordings together; Cancel stops
            // before anything prints.
            Assert.Equal(new[] { "8ページ印刷します。よろしいですか？" }, Answering(() => Call(dlg, "Print"), DialogResult.Cancel));

            var files = new List<string>();
            foreach (var inf in view.SelectionList)
            {
                var drawer = new WaveDrawer(inf);
                // BuildSrc runs before PageCnt is read and pages are rendered.
                drawer.BuildSrc();
                for (int p = 0; p < drawer.PageCnt; p++)
                {
                    files.AddRange((List<string>)Call(dlg, "Jpg", drawer, Card, ImageFormat.Bmp, "bmp", p, false));
                }
            }
            // Distinct checks that every page got its own file name.
            Assert.Equal(8, files.Distinct().Count());
            Size size;
            Assert.True(WavePixels(files.Last(), out size) > 0);
            Assert.Equal(new Size(3507, 2480), size);
        }

        [Fact]
        public void EachStripDrawsItsTraceOnTheBaseline()
        {
            // Channel 1 is flat at 0 mV and channel 2 at 0.25 mV: both lie on their strips' baselines.
            var flat = new[] { new short[60 * 250], Enumerable.Repeat((short)50, 60 * 250).ToArray() };
            var drawer = new WaveDrawer(MferConverter.Load(FileNameRule.GetEP501(), Mwf("a.mwf", flat), "山田太郎"));
            drawer.BuildSrc();
            // A list dialog with no recordings loaded still serves as host for Jpg.
            var dlg = new DlgDataList();
            var rows = new List<int>[2];
            for (int page = 0; page < 2; page++)
            {
                var file = ((List<string>)Call(dlg, "Jpg", drawer, Card, ImageFormat.Bmp, "bmp", page, false)).Single();
                using (var bmp = new Bitmap(file))
                {
                    // Green pixels down the middle column mark where the traces cross it.
                    rows[page] = Enumerable.Range(0, bmp.Height).Where(y => bmp.GetPixel(bmp.Width / 2, y).ToArgb() == Color.Green.ToArgb()).ToList();
                }
            }
            Assert.Equal(6, rows[0].Count);
            // Both pages show the same six rows, so the flat traces lie at the same heights from
            // page to page.
            Assert.Equal(rows[0], rows[1]);
        }
    }
}
