/*
 * Shows a page-by-page preview of one record and prints every page. The preview panel's drawer
 * keeps the current page, and the arrow buttons move it, repaint and refresh the page labels.
 * Printing first renders each page with that same drawer into a 300 dpi bitmap file in a new
 * temporary folder. The PrintPage handler then draws those files in order, one per sheet, and the
 * folder is deleted once Print returns.
 */
using Alvefen.MferViewer.Common;
using Alvefen.MferViewer.Data;
using Alvefen.MferViewer.Drawing;
using Alvefen.MferViewer.Forms.Component;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Alvefen.MferViewer.Forms
{
    class DlgPrint : BaseForm
    {
        /// <summary>
        /// Record handed to the preview panel, which builds the pages from it.
        /// </summary>
        Inf _inf;
        PrintPreviewPanel _preview;
        Label _l_page, _l_total;

        internal DlgPrint(Inf inf)
        {
            _inf = inf;
            Init();
        }

        void Init()
        {
            SuspendLayout();
            // Center goes before top, so the fill-docked preview is laid out last and takes only
            // the space the top bar leaves.
            CreateCenter();
            CreateTop();
            CreateBottom();
            Size = new Size(1300, 900);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            Text = "印刷";
            ResumeLayout();
            // Runs after layout so the labels show the page count at construction. The Initialized
            // event updates them again later.
            SetPageInfo();
        }

        void CreateTop()
        {
            var t = CreateT(1, 3);
            t.Dock = DockStyle.Top;
            t.Pack();
            this.Add(t);
            var p = new FlowLayoutPanel();
            p.Pack();
            t.Add(p);
            p.Add(CreateButton("印刷", PrintAll));

            var p2 = new FlowLayoutPanel();
            p2.FlowDirection = FlowDirection.TopDown;
            t.Add(p2);
            p2.Pack();

            p = new FlowLayoutPanel();
            p.FlowDirection = FlowDirection.RightToLeft;
            p.Dock = DockStyle.Fill;
            p.Pack();
            t.Add(p);
            p.Add(CreatePageControl());
         }

        void CreateBottom()
        {

        }

        void CreateCenter()
        {
            _preview = new PrintPreviewPanel(_inf);
            // The page count can change once the preview finishes initializing, so the labels are
            // refreshed then.
            _preview.Initialized += SetPageInfo;
            _preview.Dock = DockStyle.Fill;
            this.Add(_preview);
        }

        Control CreatePageControl()
        {
            var pn = new FlowLayoutPanel();
            pn.Pack();
            _l_page = CreateLabel("");
            _l_total = CreateLabel("");
            // Each button moves the drawer's page, repaints the preview to show it, then updates
            // the labels.
            Action next = () => {
                _preview.Drawer.Next();
                _preview.Refresh();
                SetPageInfo();
            };
            Action prev = () => {
                _preview.Drawer.Prev();
                _preview.Refresh();
                SetPageInfo();
            };
            var b1 = CreateButton(">", next);
            var b2 = CreateButton("<", prev);
            b1.Width = 25;
            b2.Width = 25;
            // Added in visual order: "<", current page, "/", total, ">".
            pn.Add(b2);
            pn.Add(_l_page);
            pn.Add(CreateLabel("/"));
            pn.Add(_l_total);
            pn.Add(b1);
            return pn;
        }

        void SetPageInfo()
        {
            _l_total.Text = _preview.PageCount.ToString();
            // CurrentPage is zero-based, so the first page, index 0, displays as 1.
            _l_page.Text = (_preview.Drawer.CurrentPage + 1).ToString();
        }

        void PrintAll()
        {
            using (var pd = new PrintDocument())
            using (var d = new PrintDialog())
            {
                pd.PrintPage += PrintPageAll;
                pd.DefaultPageSettings.Landscape = true;
                pd.DocumentName = "printwaveall";
                d.Document = pd;
                // Cancelling the printer dialog returns before any temp folder or bitmap is
                // created.
                if (d.ShowDialog() != DialogResult.OK) { return; }

                _printQ = new Queue<PrintAllInfo>();

                var dir = System.IO.Path.GetTempPath();
                // A random subfolder of the temp path keeps this run's bitmaps together, so one
                // recursive delete afterwards removes them all.
                dir = System.IO.Path.Combine(dir, System.IO.Path.GetRandomFileName());
                System.IO.Directory.CreateDirectory(dir);

                _printCache = new List<string>();
                // All pages are rendered in page order before Print starts, because PrintPageAll
                // takes paths from the front of _printCache.
                for (int i = 0; i < _preview.PageCount; i++)
                {
                    _printCache.AddRange(Jpg(dir, ImageFormat.Bmp, "bmp", i));
                }
                pd.EndPrint += (s, e) =>
                {
                    // Brings the dialog back to the front once the print job ends.
                    this.Activate();
                };
                pd.Print();
                // PrintDocument.Print raises its PrintPage events synchronously, so no bitmap is
                // still being read when the folder is removed.
                Directory.Delete(dir, true);
                _printCache = null;
            }
        }

        /// <summary>
        /// Writes in whatever format and extension it is given, and PrintAll passes BMP. Pixel size
        /// is the paper size scaled by 300 / GUtil.InchMM.
        /// </summary>
        List<string> Jpg(string dir, ImageFormat imgFormat, string fileExtension, int page, bool rotate = false)
        {
            var plist = new List<string>();

            var size = GConf.PaperSize;
            int dpi = 300;
            float param = dpi / GUtil.InchMM;
            int width = (int)(size.Width * param);
            int height = (int)(size.Height * param);

            if (rotate)
            {
                // XOR swap of width and height for a rotated page. With width 10 and height 7,
                // width becomes 13, height becomes 13^7 = 10, and width becomes 13^10 = 7.
                width ^= height;
                height ^= width;
                width ^= height;
            }

            if (string.IsNullOrEmpty(dir))
            {
                dir = System.IO.Path.GetTempPath();
                dir = Path.Combine(dir, Path.GetRandomFileName());
            }

            plist.Add(CreateJpg4Print(page, width, height, dpi, rotate, dir, fileExtension, imgFormat));

            return plist;
        }

        string CreateJpg4Print(int page, int w, int h, float dpi, bool rotate, string dir, string fileExtension, ImageFormat imgFormat)
        {
            var fname = Guid.NewGuid() + "_ecgwave_" + "." + fileExtension;
            fname = Path.Combine(dir, fname);
            var size = GConf.PaperSize;

            using (var bmp = new Bitmap(w, h))
            using (var g = Graphics.FromImage(bmp))
            {
                // Graphics.Transform returns a copy, so the matrix is edited and then assigned
                // back.
                var mat = g.Transform;

                // Filled before the transform is set, so the coordinates are bitmap pixels and the
                // whole bitmap turns white.
                g.FillRectangle(Brushes.White, 0, 0, w, h);

                // Scales drawing by 300 over the graphics resolution so the drawer's output fills
                // the 300 dpi pixel grid. For example, at DpiX 96 each unit becomes 3.125 pixels.
                mat.Scale(dpi / g.DpiX, dpi / g.DpiY);

                if (rotate)
                {
                    // For a rotated page the origin moves right by the paper height before the 90
                    // degree turn, which keeps the rotated drawing inside the bitmap.
                    mat.Translate(size.Height, 0);
                    mat.Rotate(90);
                }

                g.Transform = mat;

                _preview.Drawer.Draw(g, page, true);

                bmp.Save(fname, imgFormat);
            }
            return fname;
        }

        //印刷用
        List<string> _printCache;

        class PrintAllInfo
        {
            public int Ch { get; set; }
            public int Start { get; set; }
        }

        Queue<PrintAllInfo> _printQ;

        void PrintPageAll(object sender, PrintPageEventArgs e)
        {
            // Takes the front path on each call, so pages print in render order. HasMorePages
            // stays true until the list is empty.
            var path = _printCache.First();
            _printCache.RemoveAt(0);
            var g = e.Graphics;
            using (var bmp = new Bitmap(path))
            {
                // Stretches the bitmap over PageBounds, the whole sheet rather than only the
                // margin area.
                g.DrawImage(bmp, e.PageBounds);
            }
            e.HasMorePages = _printCache.Count != 0;
        }
    }
}
