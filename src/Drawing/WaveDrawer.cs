/*
 * Lays out one recording's waveform on pages of ruled strips, measured in millimetres. Each page
 * holds up to PageDataLength samples of one channel, split into strips of LineDataLength samples,
 * each drawn 250 mm wide. The constructor counts pages from the channel lengths. BuildSrc must run
 * before Draw, Next or Prev: it reads every channel into _src, one SRC per page, ordered channel
 * by channel, each strip with its points and mean. Draw takes a page index into _src. For screen
 * output it scales by DisplayScale and by the ratio of the device DPI to DpiX/DpiY. It then draws
 * the header text, grids, traces and page number, and restores the Graphics transform and unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Alvefen.MferViewer.Data;
using Alvefen.MferViewer.Common;
using System.Drawing.Text;

namespace Alvefen.MferViewer.Drawing
{
    internal class WaveDrawer
    {
        /// <summary>
        /// Grid cell size in mm. Every fifth line (25 mm) uses the solid pen.
        /// </summary>
        const int WaveGridcellSize = 5;
        const int WaveRegionWidth = 250;
        const int WaveRegionHeight = 30;
        const int WaveRegionMargin = 1;
        /// <summary>
        /// Left offset in mm of the strips. The header text is drawn to the left of this.
        /// </summary>
        const int WaveDrawX = 30;

        private Inf _inf;
        private SamplingRate _sr;

        private int _page_cnt;
        private int _current_page;
        private float _dpix = 1f;

        private float _dpiy = 1f;

        private List<SRC> _src = new List<SRC>();

        private float _scale = 1.0F; // 拡大率
        private float _rate = 1.0F;// 振幅倍率

        /// <summary>
        /// Dpi(水平)
        /// </summary>
        internal float DpiX
        {
            get { return _dpix; }
            set { _dpix = value; }
        }

        /// <summary>
        /// Dpi(垂直)
        /// </summary>
        internal float DpiY
        {
            get { return _dpiy; }
            set { _dpiy = value; }
        }
        /// <summary>
        /// 表示倍率を設定
        /// </summary>
        public float DisplayScale
        {
            get { return _scale; }
            set { _scale = value; }
        }

        /// <summary>
        /// 振幅倍率を設定
        /// </summary>
        public float Rate
        {
            get { return _rate; }
            set { _rate = value; }
        }

        /// <summary>
        /// 波形の拡大スケール
        /// 通常は「0.1」なので、それを振幅倍率で割る
        /// </summary>
        private float WaveScale
        {
            get
            {
                // At Rate 1, a data value of 1.0 is drawn 10 mm from the baseline; at Rate 2 it is
                // drawn 20 mm away.
                return 0.1f / _rate;
            }
        }

        /// <summary>
        /// mmをドット数に変換(横)
        /// </summary>
        /// <param name="mm"></param>
        /// <returns></returns>
        internal int HorizontalMMtoDot(float mm)
        {
            // DisplayScale is applied, then the result is truncated to int. Example: 25.4 mm at 96
            // dpi with scale 1.5 gives 144 dots.
            return (int)(GUtil.ToDotFromMillimeter(mm, _dpix) * _scale);
        }
        /// <summary>
        /// mmをドット数に変換
        /// </summary>
        /// <param name="mm"></param>
        /// <returns></returns>
        internal int VerticalMMtoDot(float mm)
        {
            return (int)(GUtil.ToDotFromMillimeter(mm, _dpiy) * _scale);
        }


        /// <summary>
        /// dotをmmに変換(横)
        /// </summary>
        /// <param name="dot"></param>
        /// <returns></returns>
        internal float HorizontalDotToMM(float dot)
        {
            // Inverse of HorizontalMMtoDot without truncation, so a round trip can lose up to one
            // dot.
            return GUtil.ToMillimeter(dot / _scale, _dpix);
        }
        /// <summary>
        /// dotをmmに変換
        /// </summary>
        /// <param name="dot"></param>
        /// <returns></returns>
        internal float VerticalDotToMM(float dot)
        {
            return GUtil.ToMillimeter(dot / _scale, _dpiy);
        }
        private PointF PointDotToMM(Point p)
        {
            return new PointF
            {
                X = HorizontalDotToMM(p.X),
                Y = VerticalDotToMM(p.Y)
            };
        }

        /// <summary>
        /// 描画対象の情報
        /// </summary>
        internal Inf INF
        {
            get { return _inf; }
        }

        internal WaveDrawer(Inf inf)
        {
            _inf = inf;
            _sr = new SamplingRate(_inf.Freq);
            CalcPageCount();
        }

        /// <summary>
        /// For each channel this is the ceiling of length over page length. For example, 70,000
        /// samples at 30,000 per page give 2 full pages plus a remainder, so 3. This matches the
        /// number of SRCs that BuildSrc produces.
        /// </summary>
        private void CalcPageCount()
        {
            _page_cnt = 0;
            for (int i = 0; i < _inf.ChCount; i++)
            {
                var wave = new WaveBinary(_inf, i);
                long dataLen = wave.Length;
                long pageDataLen = PageDataLength;
                long cnt = dataLen / pageDataLen;
                if (dataLen % pageDataLen > 0)
                    cnt++;
                _page_cnt += (int)cnt;
            }
        }

        internal int PageCnt
        {
            get { return _page_cnt; }
        }

        internal int CurrentPage
        {
            get { return _current_page; }
        }

        private long LineDataLength
        {
            get
            {
                return _sr.DataLengthPerSecond * 10;
            }
        }
        private long PageDataLength
        {
            get
            {
                return _sr.DataLengthPerMinute;
            }
        }
        /// <summary>
        /// 表示ページを設定
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        private int SetPage(int page)
        {
            // Clamps to the built pages. With _src empty, the page becomes -1 and 0 is returned.
            // The return value is the 1-based page number.
            if (page < 0)
                page = 0;
            if (page >= _src.Count)
                page = _src.Count - 1;
            _current_page = page;
            return page + 1;
        }
        /// <summary>
        /// 次ページへ
        /// </summary>
        /// <returns></returns>
        internal int Next()
        {
            return SetPage(_current_page + 1);
        }
        /// <summary>
        /// 前ページへ
        /// </summary>
        /// <returns></returns>
        internal int Prev()
        {
            return SetPage(_current_page - 1);
        }

        /// <summary>
        /// データの取得と成形
        /// </summary>
        internal void BuildSrc()
        {
            var page_data = new List<SRC>();

            int ch = _inf.ChCount;
            for (int i = 0; i < ch; i++)
            {
                long stime = 0;
                var wave = new WaveBinary(_inf, i);

                while (stime < wave.Length)
                {
                    // A channel's last page ends at the channel length instead of spanning a full
                    // page.
                    long etime = stime + PageDataLength;
                    if (etime > wave.Length)
                        etime = wave.Length;

                    // 1ページのデータ
                    var src = new SRC();
                    src.Ch = i;
                    src.StartSampletime = stime;
                    page_data.Add(src);

                    while (stime < etime)
                    {
                        // get sample data
                        float[] data = wave.GetData(stime, LineDataLength);
                        stime += LineDataLength;

                        // ポイントに変換する
                        PointF[] p = new PointF[data.Length];
                        double total = 0;
                        for (int j = 0; j < p.Length; j++)
                        {
                            var v = data[j];
                            total += v;
                            // X is the sample's index within the strip, and Draw scales it to
                            // millimetres.
                            p[j] = new PointF(j, v);
                        }
                        // The mean lets Draw centre each strip vertically whatever its offset.
                        src.Waves.Add(new Wave { PolyLine = p, Ave = (float)(total / p.Length) });
                    }
                }
            }
            _src = page_data;
        }

        /// <summary>
        /// 波形を描画する
        /// </summary>
        /// <param name="g"></param>
        /// <param name="page"></param>
        internal void Draw(Graphics g, int page, bool isPrint = false)
        {
            var saveMatrix = g.Transform; // 変形前のマトリクスを保存
            g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

            // Printing skips these scales and draws directly in the printer's millimetres.
            if (!isPrint)
            {
                // 印刷用ではないとき
                g.ScaleTransform(_scale, _scale);

                // 描画するデバイスのDPIからへんけいする
                float disp_scaleX = g.DpiX / _dpix;
                // Example: if the device reports 96 dpi and DpiX is 192, the ratio is 0.5, so
                // everything is drawn at twice the size.
                float disp_scaleY = g.DpiY / _dpiy;
                g.ScaleTransform(1f / disp_scaleX, 1f / disp_scaleY);
            }

            var unit = g.PageUnit;
            g.PageUnit = GraphicsUnit.Millimeter;

            // Maps sample indices to millimetres so that one strip spans 250 mm.
            float polyScaleX = (float)WaveRegionWidth / LineDataLength;
            float polyScaleY = WaveScale;

            var captionFontS = GConf.PrintFontS;
            var pen = GConf.PrintWavePen;

            using (var black_pen = new Pen(Color.Black, 0))
            using (var black_brush = new SolidBrush(Color.Black))
            {
                var lineMatrix = g.Transform;
                // Moves 30 mm right and 2 mm down. lineMatrix is a copy of the transform, so a
                // change takes effect only when it is assigned back.
                lineMatrix.Translate(WaveDrawX, 2);
                g.Transform = lineMatrix;

                // _src[page] throws if page is outside the built pages.
                var s = _src[page];
                var ch = s.Ch;
                DrawInformation(g, black_brush, ch, s);

                // 波形領域の高さ　- はみ出し調整
                int lineOffset = 31;
                // 1波の高さ
                int waveHeight = lineOffset / 4 * 3;

                int i = 0;
                foreach (var wave_data in s.Waves)
                {
                    // グリッド描画
                    g.Transform = lineMatrix;
                    DrawGrid(g, isPrint);

                    // 行ごとに10秒単位の経過時間を表記する
                    int idx = i++;
                    int seconds = (idx + 1) * 10;
                    // With this DrawString overload, TopRight keeps x and raises the text by its
                    // height. The label therefore starts at 251 mm, just right of the strip, with
                    // its bottom on the strip's lower edge.
                    g.DrawString(seconds.ToString(), captionFontS, black_brush, 251, WaveRegionHeight, ContentAlignment.TopRight);

                    // 31 / 4 * 3 is integer math, 7 * 3 = 21, so the baseline sits 21 mm below the
                    // top of the strip.
                    g.TranslateTransform(0, waveHeight);
                    // The negative Y scale makes larger values go up.
                    g.ScaleTransform(polyScaleX, -1f / polyScaleY);

                    // Translating after the scale works in data units, so taking away the strip
                    // mean centres the trace on the baseline.
                    g.TranslateTransform(0, -wave_data.Ave);
                    GraphicsExtension.DrawLines(g, pen, wave_data.PolyLine.ToList());

                    // Returns to the strip origin, then moves lineMatrix 31 mm down (30 mm of
                    // strip plus a 1 mm gap). The move takes effect at the next assignment.
                    g.Transform = lineMatrix;
                    lineMatrix.Translate(0, lineOffset);
                }
                // After the loop this origin lies below the last strip, which is where the footer
                // goes.
                g.Transform = lineMatrix;

                // Insetting 1 mm on every side leaves 248 by 8 mm for the centred page number.
                var footerRect = new Rectangle(0, 0, WaveRegionWidth, 10);
                var pagestr = string.Format("- {0} -", page + 1);
                footerRect.X += 1;
                footerRect.Y += 1;
                footerRect.Width -= 2;
                footerRect.Height -= 2;
                g.DrawString(pagestr, captionFontS, black_brush, footerRect, ContentAlignment.MiddleCenter);
            }

            // Restores the unit and transform so the caller's Graphics keeps its state.
            g.PageUnit = unit;

            g.Transform = saveMatrix; // マトリクスを戻す
        }
        /// <summary>
        /// 個票情報を描画
        /// </summary>
        /// <param name="g"></param>
        private void DrawInformation(Graphics g, Brush textBrush, int ch, SRC src)
        {
            var saveMatrix = g.Transform; // 変形前のマトリクスを保存

            string s = (src.Ch + 1) + "ch";
            float x = 0;
            float y = 0;
            Font chFont = GConf.PrintFontL;
            Font captionFont = GConf.PrintFontM;
            Font smallFont = GConf.PrintFontS;

            // Shifts 2 mm left, so header text right-aligned to x = 0 ends 2 mm before the strips.
            g.TranslateTransform(-2, 0);

            SizeF sF = g.MeasureString(s, chFont);
            // BottomLeft in GraphicsExtension moves the text left by its width and keeps y as its
            // top. Each value therefore ends at x, and lines stack downward as y grows.
            g.DrawString(s, chFont, textBrush, x, y, ContentAlignment.BottomLeft);

            if (_inf.HREnabled)
            {
                y += sF.Height;
                s = string.Format("HR: {0}", _inf.HR);
                g.DrawString(s, captionFont, textBrush, x, y, ContentAlignment.BottomLeft);
            }

            // 測定時間の描画(開始日時描画)
            DateTime dt = _sr.SampletimeToDate(_inf, src.StartSampletime);
            y += sF.Height;
            s = dt.ToString("yyyy/MM/dd");
            g.DrawString(s, captionFont, textBrush, x, y, ContentAlignment.BottomLeft);

            SizeF szS = g.MeasureString(s, captionFont);
            y += szS.Height;
            s = dt.ToString("HH:mm");
            g.DrawString(s, captionFont, textBrush, x, y, ContentAlignment.BottomLeft);

            float lh = szS.Height;
            float lh2 = lh * 2;

            // That overload does not shift BottomRight, so field labels start at x = -28. Each
            // value is drawn one line lower, right-aligned to x = 0.
            x = -28;
            y += lh;
            y += lh2;
            g.DrawString("氏名　　：", smallFont, textBrush, x, y, ContentAlignment.BottomRight);
            y += lh;
            g.DrawString(_inf.PatientName, smallFont, textBrush, 0, y, ContentAlignment.BottomLeft);
            y += lh2;
            g.DrawString("患者ＩＤ：", smallFont, textBrush, x, y, ContentAlignment.BottomRight);
            y += lh;
            g.DrawString(_inf.PatientID, smallFont, textBrush, 0, y, ContentAlignment.BottomLeft);

            //サイズ復元
            g.Transform = saveMatrix;
        }

        /// <summary>
        /// グリッドを描画する
        /// </summary>
        /// <param name="g"></param>
        /// <param name="isPrint"></param>
        private void DrawGrid(Graphics g, bool isPrint)
        {
            var saveMatrix = g.Transform; // 変形前のマトリクスを保存

            int cellW = WaveGridcellSize;
            int cellH = WaveGridcellSize;
            int large = WaveGridcellSize * 5;

            // 線
            Pen largePen = GConf.GridPen;
            Pen normalPen = GConf.GridPenDash;
            int sx = WaveRegionWidth;
            int sy = WaveRegionHeight;

            Pen p = largePen;
            // Draws 51 vertical lines from 0 to 250 mm: solid where x is a multiple of 25, dashed
            // elsewhere.
            for (int x = 0; x <= sx; x += cellW)
            {
                p = (x % large == 0) ? largePen : normalPen;
                g.DrawLine(p, x, 0, x, sy);
            }
            // Draws seven horizontal lines from 0 to 30 mm, all solid.
            for (int y = 0; y <= sy; y += cellH)
            {
                g.DrawLine(largePen, 0, y, sx, y);
            }

            // border
            g.DrawRectangle(largePen, 0, 0, sx, sy);

            //サイズ復元
            g.Transform = saveMatrix;
        }

        /// <summary>
        /// One strip: points with X as the sample index and Y as the value, plus the mean value.
        /// </summary>
        private class Wave
        {
            public float Ave { get; set; }
            public PointF[] PolyLine { get; set; }
        }

        /// <summary>
        /// One page: the channel, the index of its first sample, and its strips in time order.
        /// </summary>
        private class SRC
        {
            public int Ch { get; set; }
            public long StartSampletime { get; set; }

            private List<Wave> _waves = new List<Wave>();
            public List<Wave> Waves
            {
                get { return _waves; }
                set { _waves = value; }
            }
        }
    }
}
