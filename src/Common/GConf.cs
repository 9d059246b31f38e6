/*
 * Shared drawing settings: pens, brushes, fonts and colors for the on-screen waveform, grid, focus
 * highlight and date text, plus print fonts and a paper size. Apart from PaperSize, each is static
 * readonly and created once per process, so callers draw with the same objects instead of
 * allocating their own.
 */
using System.Drawing;

namespace Alvefen.MferViewer.Common
{
    class GConf
    {
        public const int A4mmWidth = 210;
        public const int A4mmHeight = 297;

        private GConf _conf = new GConf();

        private GConf() {}

        ~GConf()
        {
            WavePen.Dispose();
            WaveBrush.Dispose();
            DateTimeFont.Dispose();
            DatetimeBrush.Dispose();
            GridPen.Dispose();
            GridPenDash.Dispose();
            PrintFontL.Dispose();
            PrintFontM.Dispose();
            PrintFontS.Dispose();
            PrintWavePen.Dispose();
            FocusBrush.Dispose();
            FocusPen.Dispose();
        }

        internal static readonly Color WaveColor = Color.Lime;
        internal static readonly Brush WaveBrush = new SolidBrush(WaveColor);
        /// <summary>
        /// A width of 0 makes GDI+ draw a one-pixel line, whatever scaling transform the Graphics
        /// has.
        /// </summary>
        internal static readonly Pen WavePen = new Pen(WaveColor, 0.0f);

        internal static readonly Color FocusColor = Color.HotPink;
        internal static readonly Pen FocusPen = new Pen(FocusColor, 0.0f);
        /// <summary>
        /// An alpha of 96 out of 255 makes the focus fill about 38% opaque, so the waveform stays
        /// visible underneath.
        /// </summary>
        internal static readonly Brush FocusBrush = new SolidBrush(Color.FromArgb(96, FocusColor));

        internal static readonly Font DateTimeFont = new Font(FontFamily.GenericSansSerif, 12.0f, FontStyle.Bold);
        internal static readonly Brush DatetimeBrush = new SolidBrush(Color.Cyan);

        internal static readonly Color GridColor = Color.DarkGray;
        internal static readonly Pen GridPen = new Pen(GridColor, 0.0f);
        internal static readonly Pen GridPenDash = new Pen(GridColor, 0.0f) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash };

        internal static readonly Font PrintFontL = new Font("ＭＳ ゴシック", 24);
        internal static readonly Font PrintFontM = new Font("ＭＳ ゴシック", 14);
        internal static readonly Font PrintFontS = new Font("ＭＳ ゴシック", 9);
        internal static readonly Color PrintWaveColor = Color.Green;
        internal static readonly Pen PrintWavePen = new Pen(PrintWaveColor, 0.0f);

        /// <summary>
        /// Matches the A4 millimetre constants above with width and height swapped, which is A4 in
        /// landscape.
        /// </summary>
        private static SizeF _paperSize = new SizeF(297, 210);
        public static SizeF PaperSize
        {
            get { return _paperSize; }
            set { _paperSize = value; }
        }
    }
}
