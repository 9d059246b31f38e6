/*
 * Draws one channel's wave at a fixed paper scale and keeps a horizontal scroll bar in step with
 * the first visible sample. SetData must come first: it builds the sampling rate and the channel's
 * WaveBinary, sizes the scroll bar and moves to sample 0. Until then the resize handler and
 * SetCenterSampletime return early, and painting only clears to black. Every move goes through
 * SetStart, which clamps the start, syncs the scroll bar, reports the new range through
 * StartSampletimeChanged and repaints. Screen DPI is read once, on first use, and turns
 * millimetres and millivolts into pixels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Alvefen.MferViewer.Common;
using Alvefen.MferViewer.Data;
using Alvefen.MferViewer.Drawing;

namespace Alvefen.MferViewer.Forms.Component
{
    /// <summary>
    /// The zoomed wave of one channel at the ECG paper scale (25 mm/s, 10 mm/mV), with a scroll bar
    /// over the whole recording.
    /// </summary>
    class ExpWavePanel : Panel, IDataView
    {
        /// <summary>
        /// Called with the first visible sample and the count of visible samples whenever the view
        /// moves.
        /// </summary>
        internal Action<long, long> StartSampletimeChanged;
        /// <summary>
        /// Passed with the vertical DPI to GUtil.DotPerMvolt to get the trace's pixels per
        /// millivolt.
        /// </summary>
        const float MvPer5mm = 0.5f;
        const int GridCellMM = 5;
        /// <summary>
        /// Top of the grid and wave area; the channel label and the start time are drawn above it
        /// at y 0.
        /// </summary>
        const int WaveStartY = 25;
        Inf _inf;
        SamplingRate _sr;
        WaveBinary _binary;
        int _ch;
        /// <summary>
        /// First visible sample, always kept by SetStart between 0 and Length - VisibleCount.
        /// </summary>
        long _start;
        /// <summary>
        /// Zero until InitDpi reads them from a Graphics of this control; zero means not yet read.
        /// </summary>
        float _dpix, _dpiy;
        HScrollBar _scroll;

        internal ExpWavePanel(int ch)
        {
            _ch = ch;
            DoubleBuffered = true;
            Paint += PaintEvent;
            // A resize changes VisibleCount, so the scroll bar's page size and the clamp on the
            // start are redone at the current start.
            SizeChanged += (s, e) =>
            {
                if (_inf == null) { return; }
                InitScroll();
                SetStart(_start);
            };
            _scroll = new HScrollBar();
            _scroll.Dock = DockStyle.Bottom;
            // SetStart also writes Value, so comparing first keeps the two from calling each other
            // again.
            _scroll.ValueChanged += (s, e) =>
            {
                if (_scroll.Value != _start) { SetStart(_scroll.Value); }
            };
            this.Add(_scroll);
        }

        float DotPerSample { get { return GUtil.DotPerSampletime(_sr, DpiX); } }
        float DpiX { get { InitDpi(); return _dpix; } }
        float DpiY { get { InitDpi(); return _dpiy; } }
        void InitDpi()
        {
            if (_dpix != 0) { return; }
            using (var g = CreateGraphics())
            {
                _dpix = g.DpiX;
                _dpiy = g.DpiY;
            }
        }

        /// <summary>
        /// Samples that fit across the panel width, at least 1. For example, a width of 1000 pixels
        /// at 4 pixels per sample gives 250.
        /// </summary>
        long VisibleCount { get { return Math.Max(1, (long)(Width / DotPerSample)); } }

        public void SetData(Inf inf)
        {
            _inf = inf;
            _sr = new SamplingRate(inf.Freq);
            _binary = new WaveBinary(inf, _ch);
            InitScroll();
            SetStart(0);
        }

        /// <summary>
        /// Starts half a view before the sample so it sits in the middle; SetStart then clamps, so
        /// a point near either end leaves the view against that end.
        /// </summary>
        internal void SetCenterSampletime(long sampletime)
        {
            if (_inf == null) { return; }
            SetStart(sampletime - VisibleCount / 2);
        }

        void InitScroll()
        {
            _scroll.Minimum = 0;
            // A user can drag Value only up to Maximum - LargeChange + 1 = (Length - 1) -
            // VisibleCount + 1, which equals the largest start SetStart allows.
            _scroll.Maximum = (int)Math.Max(0, _binary.Length - 1);
            _scroll.LargeChange = (int)VisibleCount;
            // A small step is a tenth of a view, at least one sample.
            _scroll.SmallChange = (int)Math.Max(1, VisibleCount / 10);
        }

        void SetStart(long start)
        {
            // Largest start that still fills the view; a recording shorter than the view gives 0.
            var max = Math.Max(0, _binary.Length - VisibleCount);
            _start = Math.Max(0, Math.Min(start, max));
            // Writing Value only when it differs keeps the ValueChanged handler from running again
            // for the same start.
            if (_scroll.Value != _start) { _scroll.Value = (int)_start; }
            if (StartSampletimeChanged != null)
            {
                StartSampletimeChanged(_start, VisibleCount);
            }
            Refresh();
        }

        void PaintEvent(object sender, PaintEventArgs e)
        {
            var g = e.Graphics;
            g.Clear(Color.Black);
            if (_inf == null) { return; }

            // The scroll bar is docked inside the panel, so drawing stops above it, and the
            // baseline lies midway between WaveStartY and that bottom.
            int bottom = Height - _scroll.Height;
            float base_y = (WaveStartY + bottom) / 2f;
            DrawGrid(g, bottom, base_y);

            var dx = DotPerSample;
            var dy = GUtil.DotPerMvolt(DpiY, MvPer5mm);
            // One sample more than the view, so the line reaches the right edge.
            var data = _binary.GetData(_start, VisibleCount + 1);
            // The trace is drawn around the mean of the visible samples, which keeps an offset
            // from pushing it off the panel.
            var ave = data.Length > 0 ? data.Average() : 0;
            var points = new List<PointF>();
            for (int i = 0; i < data.Length; i++)
            {
                // x is the distance from the first visible sample in pixels; y rises above the
                // baseline for values over the mean.
                points.Add(new PointF(i * dx, base_y - (data[i] - ave) * dy));
            }
            g.DrawLines(GConf.WavePen, points);

            // Channels are shown counting from 1.
            g.DrawString(string.Format("{0}ch", _ch + 1), GConf.DateTimeFont, GConf.WaveBrush, 0, 0);
            var text = _sr.SampletimeToDate(_inf, _start).ToString("yyyy/MM/dd HH:mm:ss");
            g.DrawString(text, GConf.DateTimeFont, GConf.DatetimeBrush, 50, 0);
        }

        /// <summary>
        /// 5 mm cells, solid every 25 mm, as on ECG paper.
        /// </summary>
        void DrawGrid(Graphics g, int bottom, float base_y)
        {
            // Each axis is converted with its own DPI, because the horizontal and vertical DPI can
            // differ.
            var cx = GUtil.ToDotFromMillimeter(GridCellMM, DpiX);
            var cy = GUtil.ToDotFromMillimeter(GridCellMM, DpiY);
            // Every fifth line, from x 0, uses the solid pen.
            for (int i = 0; i * cx < Width; i++)
            {
                g.DrawLine(i % 5 == 0 ? GConf.GridPen : GConf.GridPenDash, i * cx, WaveStartY, i * cx, bottom);
            }
            // Lines go out from the baseline in both directions, so the baseline is always solid;
            // the loop stops when the upper line would pass WaveStartY, and the lower one at the
            // same distance stays within bottom.
            for (int i = 0; base_y - i * cy >= WaveStartY; i++)
            {
                var pen = i % 5 == 0 ? GConf.GridPen : GConf.GridPenDash;
                g.DrawLine(pen, 0, base_y - i * cy, Width, base_y - i * cy);
                g.DrawLine(pen, 0, base_y + i * cy, Width, base_y + i * cy);
            }
        }
    }
}
