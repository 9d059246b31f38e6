/*
 * Draws one recording channel as a stack of rows, each holding LineMS milliseconds of samples,
 * beside a vertical scroll bar whose value is the first visible row. SetData derives the samples
 * per row and the wave source, then sizes the scroll range; BuildDrawSrc cuts the visible rows
 * into CompWaveSrc polylines, and PaintEvent draws the grid, those rows and a highlight box.
 * Scrolling, resizing and SetData each rebuild the row sources before repainting. Left clicks in
 * the wave area are turned into sample positions and passed to LeftClicked. SetExpRange moves the
 * highlight and scrolls it into view. Every method returns early until SetData has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Alvefen.MferViewer.Common;
using Alvefen.MferViewer.Data;
using Alvefen.MferViewer.Drawing;
using Alvefen.MferViewer.Mfer;

namespace Alvefen.MferViewer.Forms.Component
{
    class CompWavePanel : Panel, IDataView
    {
        /// <summary>
        /// Receives the absolute sample position under a left click inside the wave area.
        /// </summary>
        internal Action<long> LeftClicked;
        const long LineMS = 60000;
        /// <summary>
        /// Samples in one row, set by SetData; both row offsets and the horizontal scale are built
        /// from it.
        /// </summary>
        long _line_data_len;
        const float LineMV = 3.0f;
        const int LineHeight = 25;
        const int WaveStartX = 100;
        const int WaveStartY = 25;
        /// <summary>
        /// Counts the rows that fit under the header band, plus one partly visible row; e.g. a
        /// height of 325 leaves 300 px, giving 12 + 1 = 13 rows.
        /// </summary>
        int VisibleRowCount { get { return WaveRegionHeight / LineHeight + 1; } }
        Inf _inf;
        SamplingRate _sr;
        WaveBinary _binary;
        int _ch;

        /// <summary>
        /// Mirrors the scroll value; PointToSampletime reads it as the first visible row.
        /// </summary>
        int _start_row;
        /// <summary>
        /// Pixels left for the trace after the label column on the left and the scroll bar on the
        /// right.
        /// </summary>
        int LineWidth { get { return Width - WaveStartX - _scroll.Width; } }
        int WaveRegionHeight { get { return Height - LineHeight; } }
        ScrollBar _scroll;

        List<CompWaveSrc> _draw_src;
        internal CompWavePanel(int ch)
        {
            _ch = ch;

            DoubleBuffered = true;
            Paint += PaintEvent;
            SizeChanged += SizeChangeEvent;
            _scroll = new VScrollBar();
            _scroll.Dock = DockStyle.Right;
            // BuildDrawSrc reads _scroll.Value, so every change of the bar rebuilds the visible
            // rows before the repaint.
            _scroll.ValueChanged += (s, e) => 
            {
                _start_row = _scroll.Value;
                BuildDrawSrc();
                Refresh();
            };
            this.Add(_scroll);
            // Taking focus on mouse enter lets the panel receive MouseWheel events, which WinForms
            // sends to the focused control.
            MouseEnter += (s, e) => { Focus(); };
            MouseClick += MouseClicked;
            MouseWheel += MouseWheelEvent;
        }
    
        void MouseWheelEvent(object sender, MouseEventArgs e)
        {
            // Each wheel notch moves three rows; wheel up (positive delta) goes back toward
            // earlier rows.
            int delta = e.Delta > 0 ? -3 : 3;
            int v = _scroll.Value + delta;
            // Dragging can only reach Maximum - LargeChange + 1, so the wheel is clamped to the
            // same top; setting Value then fires ValueChanged, which rebuilds and repaints.
            if (v > _scroll.Maximum - _scroll.LargeChange + 1) { v = _scroll.Maximum - _scroll.LargeChange + 1; }
            if (v < _scroll.Minimum) { v = _scroll.Minimum; }
            _scroll.Value  = v;
            _start_row = v;
        }

        void InitScroll()
        {
            if (_inf == null) { return; }
            var vc = VisibleRowCount;
            // Rows needed for the whole recording, less the rows that fit on screen, so the last
            // row can reach the bottom; e.g. 10 rows of data with 13 visible clamps to 0. The thumb
            // stops LargeChange - 1 short of Maximum, so Maximum is raised by that much.
            var max = (_binary.Length / _line_data_len) + 1;
            max -= vc;
            if (max < 0) { max = 0; }
            _scroll.Minimum = 0;
            _scroll.Maximum = (int)max + _scroll.LargeChange - 1;
        }

        void SizeChangeEvent(object sender, EventArgs e)
        {
            // The scroll range depends on VisibleRowCount, so it is recomputed before the rows are
            // rebuilt for the new height.
            InitScroll();
            BuildDrawSrc();
            Refresh();
        }
        public void SetData(Inf inf)
        {
            _inf = inf;
            _sr = new SamplingRate(inf.Freq);
            _line_data_len = _sr.Ms2DataLength(LineMS);
            _binary = new WaveBinary(inf, _ch);
            InitScroll();
            // Resetting to row 0 may not fire ValueChanged when the value is already 0, so
            // BuildDrawSrc is also called directly.
            _scroll.Value = 0;
            BuildDrawSrc();
        }
        void BuildDrawSrc()
        {
            if (_inf == null) { return; }
            // The compression level is chosen from the row length alone, so every row is reduced
            // the same way.
            var comp_len = CompWaveSrc.CompLevel(_line_data_len);
            var w = _line_data_len;
            var height = VisibleRowCount;
            // The first visible row begins at scroll value × samples per row; each pass then
            // advances one row.
            var sp = (long)_scroll.Value * w;
            var draws = new List<CompWaveSrc>();
            for(int row = 0; row < height; row++)
            {
                var src = _binary.GetData(sp, _line_data_len);
                var w_src = CompWaveSrc.MakeWavePolyLine((int)comp_len, src);
                w_src.StartSampletime = sp;
                w_src.Start = _sr.SampletimeToDate(_inf, sp);
                draws.Add(w_src);
                sp += w;
                // Stops once the next row would start at or past the end of the data, so no empty
                // row is added.
                if (sp >= _binary.Length) { break; }
            }
            _draw_src = draws;
        }
        void PaintEvent(object sender, PaintEventArgs e)
        {
            var  g = e.Graphics;
            // The order of these calls is the layering order: grid first, then traces, then the
            // highlight on top.
            g.Clear(Color.Black);
      
            DrawGrid(g);
            DrawWave(g);
            DrawExpRect(g);
        }

        void DrawGrid(Graphics g)
        {
            if (_sr == null) { return; }
            var saved = g.Transform;
            // The dashed lines are given in sample units, and the matrix below maps samples to
            // pixels across LineWidth; one line is drawn every 10 seconds of samples.
            var sx = GUtil.ScaleX(LineWidth, _line_data_len);
            var msdl10s = _sr.Ms2DataLength(10 * 1000);
            int sy = this.Height;
            // A solid rule separates the header band from the first row.
            g.DrawLine(GConf.GridPen
                , WaveStartX, LineHeight
                , this.Width, LineHeight
                );
            var m = new Matrix();
            m.Translate(WaveStartX, 0);
            m.Scale(sx, 1);
            g.Transform = m;

            var pd = GConf.GridPenDash;
            for (long x = 0; x < _line_data_len; x += msdl10s)
            {
                g.DrawLine(pd, x, WaveStartY, x, sy);
            }
            g.Transform = saved;
        }

        void DrawWave(Graphics g)
        {
            if (_draw_src == null || _draw_src.Count == 0) { return; }
            var saved = g.Transform;
            var sy = GUtil.ScaleY(LineHeight, LineMV);
            var sx = GUtil.ScaleX(LineWidth, _line_data_len);
            int base_y = WaveStartY;
            // Each trace is centred vertically in its row.
            base_y += LineHeight / 2;
            int wave_start_x = WaveStartX;

            var wave_pen = GConf.WavePen;
            var dt_font = GConf.DateTimeFont;
            var dt_brush = GConf.DatetimeBrush;
            var text = string.Format("{0}ch", _ch + 1);
            // The channel label is 1-based; the header also shows the start time of the first
            // visible row.
            g.DrawString(text, dt_font, GConf.WaveBrush, 0, WaveStartY, ContentAlignment.TopRight);

            text = _draw_src.First().Start.ToString("yyyy/MM/dd HH:mm");

            g.DrawString(text, dt_font, dt_brush, WaveStartX + 5, WaveStartY, ContentAlignment.TopRight);

            var date_left_offset = new PointF(-3, 0);
            foreach (var src in _draw_src)
            {
                var m = new Matrix();
                m.Translate(wave_start_x, base_y);
                g.Transform = m;
                var d = src.Start;
                // Time labels appear only on rows starting on a five-minute mark; they are drawn
                // before scaling so the text is not stretched.
                if (d.Minute % 5 == 0)
                {
                    g.DrawString(d.ToString("HH:mm"), dt_font, dt_brush, date_left_offset, ContentAlignment.MiddleLeft);
                }
                m.Scale(sx, sy);
                // With Matrix's default prepend order, this shift is applied to points before the
                // scale, so each trace is moved by its own average and sits centred on its
                // baseline.
                m.Translate(0, -src.Ave);
                g.Transform = m;
                g.DrawLines(wave_pen, src.Wave);
                // The next row is drawn one LineHeight lower.
                base_y += LineHeight;
            }
      
            g.Transform = saved;
        }

        void DrawExpRect(Graphics g)
        {
            if (_inf == null) { return; }
            var saved_clip = g.Clip;
            int base_x = WaveStartX;
            int base_y = WaveStartY;
            int width = LineWidth;
            int height = WaveRegionHeight;

            // The clip keeps the highlight inside the wave region, inset by one pixel on each
            // side.
            var clip = new RectangleF(base_x + 1, WaveStartY, width - 2, height);
            g.SetClip(clip);
      
            g.TranslateTransform(base_x, base_y);
            g.ScaleTransform(GUtil.ScaleX(width, _line_data_len), 1);
            int exp_range = (int)_exp_range;
            int rect_height = LineHeight;
            // The highlight start is made relative to the first visible row; the quotient gives
            // the row and the remainder gives the column. E.g. 1000 samples per row, scroll 2 and
            // start 2500 give offset 500, so column 500 in row 0.
            long target_col = _exp_start - ((long)_scroll.Value * _line_data_len);
            int rect_ex_x = (int)(target_col % _line_data_len);
            int rect_ex_y = (int)(target_col / _line_data_len) * LineHeight;

            int line_data_len = (int)_line_data_len;
            int tx = rect_ex_x + (int)_exp_range;

            List<Rectangle> rects = new List<Rectangle>();
            // A highlight that runs past the row end is split, and the overflow continues at
            // column 0 of the next row. E.g. column 900, range 300, row 1000 gives tx 1200 and d
            // 200: one piece 100 wide and one piece 200 wide below it.
            if (tx > line_data_len)
            {
                int d = tx - line_data_len;
                var r1 = new Rectangle(rect_ex_x, rect_ex_y, exp_range - d, rect_height);
                rects.Add(r1);
                var r2 = new Rectangle(0, rect_ex_y + rect_height, d, rect_height);
                rects.Add(r2);
            }
            else
            {
                var r = new Rectangle(rect_ex_x, rect_ex_y, exp_range, rect_height);
                rects.Add(r);
            }

      
            var brush = GConf.FocusBrush;
            var pen = GConf.FocusPen;

            var rs = rects.ToArray();
            g.DrawRectangles(pen, rs);
            g.FillRectangles(brush, rs);
      
            // The transform and clip are restored so later drawing in this paint pass is
            // unaffected.
            g.ResetTransform();
            g.Clip = saved_clip;
            saved_clip.Dispose();
        }
        void MouseClicked(object sender, MouseEventArgs e)
        {
            if (_inf == null) { return; }
            var p = e.Location;
            // Clicks in the label column, the header band or on the scroll bar are ignored.
            var rect = new Rectangle(WaveStartX, WaveStartY, LineWidth, WaveRegionHeight);
            if (!rect.Contains(p)) { return; }
            switch (e.Button)
            {
                case MouseButtons.Left:
                    MouseLeftClicked(p);
                    break;
            }
        }

        void MouseLeftClicked(Point p)
        {
            var st = PointToSampletime(p);
            if (LeftClicked != null)
            {
                LeftClicked(st);
            }
        }

        long PointToSampletime(Point p)
        {
            int dx = p.X - WaveStartX;
            int dy = p.Y - WaveStartY;
            // Rows come from the first visible row plus the whole rows under the pointer, and the
            // column is the pixel offset divided by the grid's pixels-per-sample factor. E.g. with
            // a factor of 0.5, dx 250 adds 500 samples.
            return (_start_row * _line_data_len) 
                + ((dy / LineHeight) * _line_data_len)
                + (long)(dx / GUtil.ScaleX(LineWidth, _line_data_len));
        }

        /// <summary>
        /// The highlighted span, in absolute samples, drawn by DrawExpRect.
        /// </summary>
        long _exp_start, _exp_range;
        internal void SetExpRange(long start, long range)
        {
            if (_inf == null) { return; }
            _exp_start = start; _exp_range = range;
            var start_row = start / _line_data_len;
            var sp = _line_data_len * _scroll.Value;
            var ep = sp + _line_data_len * VisibleRowCount;
            // When the highlight starts above the view, its row becomes the first row. When it
            // starts below, its row becomes the last row: e.g. row 40 with 13 visible rows scrolls
            // to 28. Setting the scroll value also rebuilds the rows.
            if (start < sp)
            {
                _start_row = (int)start_row;
                _scroll.Value = (int)start_row;
            }
            else if (start >= ep)
            {
                _start_row = (int)(start_row - VisibleRowCount) + 1;
                _scroll.Value = _start_row;
            }
            Refresh();
        }
    }
}
