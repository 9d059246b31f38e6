using System;
using System.Drawing;
using System.Windows.Forms;
using Alvefen.MferViewer.Common;
using Alvefen.MferViewer.Data;
using Alvefen.MferViewer.Drawing;

namespace Alvefen.MferViewer.Forms.Component
{
    /// <summary>
    /// Shows the drawer's current page as a white A4-landscape sheet scaled to fit the panel.
    /// </summary>
    class PrintPreviewPanel : Panel
    {
        /// <summary>
        /// Raised once the drawer's pages are built.
        /// </summary>
        internal Action Initialized;
        bool _built;

        internal WaveDrawer Drawer { get; private set; }
        internal int PageCount { get { return Drawer.PageCnt; } }

        internal PrintPreviewPanel(Inf inf)
        {
            Drawer = new WaveDrawer(inf);
            DoubleBuffered = true;
            ResizeRedraw = true;
            BackColor = Color.Gray;
            Paint += PaintEvent;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (_built) { return; }
            Drawer.BuildSrc();
            _built = true;
            if (Initialized != null) { Initialized(); }
        }

        void PaintEvent(object sender, PaintEventArgs e)
        {
            if (!_built) { return; }
            var g = e.Graphics;
            var paper = GConf.PaperSize;
            Drawer.DpiX = g.DpiX;
            Drawer.DpiY = g.DpiY;
            float pw = GUtil.ToDotFromMillimeter(paper.Width, g.DpiX);
            float ph = GUtil.ToDotFromMillimeter(paper.Height, g.DpiY);
            float scale = Math.Min((Width - 20) / pw, (Height - 20) / ph);
            if (scale <= 0) { return; }
            Drawer.DisplayScale = scale;
            float x = (Width - pw * scale) / 2;
            float y = (Height - ph * scale) / 2;
            g.FillRectangle(Brushes.White, x, y, pw * scale, ph * scale);
            // The drawer works in millimetres, so the sheet's corner is given in them too.
            g.TranslateTransform(GUtil.ToMillimeter(x, g.DpiX), GUtil.ToMillimeter(y, g.DpiY));
            Drawer.Draw(g, Drawer.CurrentPage);
        }
    }
}
