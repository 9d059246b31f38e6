using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Drawing.Drawing2D;


namespace Alvefen.MferViewer.Drawing
{
    /// <summary>
    /// Graphicsオブジェクトの拡張クラス
    /// </summary>
    static class GraphicsExtension
    {
        /// <summary>
        /// 長方形を描画
        /// </summary>
        /// <param name="g"></param>
        /// <param name="pen"></param>
        /// <param name="rect"></param>
        public static void DrawRectangle(this Graphics g, Pen pen, RectangleF rect)
        {
            g.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
        }
        /// <summary>
        /// 複数の長方形を描画
        /// </summary>
        /// <param name="g"></param>
        /// <param name="brush"></param>
        /// <param name="rects"></param>
        public static void FillRectangles(this Graphics g, Brush brush, IList<RectangleF> rects)
        {
            if (rects == null || rects.Count == 0)
            {
                return;
            }

            g.FillRectangles(brush, rects.ToArray());
        }

        /// <summary>
        /// 文字列を位置指定して描画可能
        /// </summary>
        /// <param name="g"></param>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <param name="brush"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="alignment"></param>
        public static RectangleF DrawString(this Graphics g, string text,
            Font font, Brush brush,
            float x, float y, ContentAlignment alignment,
            bool fillBackGround = false, Color backColor = default(Color))
        {
            if (string.IsNullOrEmpty(text))
            {
                // Empty or null text draws nothing and returns an empty rectangle, so callers can
                // stack returned sizes without a check.
                return new RectangleF();
            }

            // 左上の座標を得る
            SizeF s = g.MeasureString(text, font);
            // Moves the anchor so the text lands on the named side of (x, y), not inside a box.
            // BottomLeft shifts left by the full width, so the text ends at x and starts below y.
            // Example: text 20 wide, 6 high, TopCenter at (100, 50) is drawn from (90, 44).
            switch (alignment)
            {
                case ContentAlignment.BottomCenter:
                    x -= s.Width / 2;
                    break;

                case ContentAlignment.BottomLeft:
                    x -= s.Width;
                    break;

                case ContentAlignment.MiddleCenter:
                    x -= s.Width / 2;
                    y -= s.Height / 2;
                    break;

                case ContentAlignment.MiddleLeft:
                    x -= s.Width;
                    y -= s.Height / 2;
                    break;

                case ContentAlignment.MiddleRight:
                    y -= s.Height / 2;
                    break;

                case ContentAlignment.TopCenter:
                    x -= s.Width / 2;
                    y -= s.Height;
                    break;

                case ContentAlignment.TopLeft:
                    x -= s.Width;
                    y -= s.Height;
                    break;

                case ContentAlignment.TopRight:
                    y -= s.Height;
                    break;
            }

            // The background uses the same measured size and shifted corner as the text, so the
            // fill sits exactly under it.
            if (fillBackGround)
            {
                using (SolidBrush back = new SolidBrush(backColor))
                {
                    g.FillRectangle(back, x, y, s.Width, s.Height);
                }
            }

            // Values not listed (such as BottomRight) leave (x, y) as the top-left corner, so the
            // text runs right and down from the point.
            g.DrawString(text, font, brush, x, y);
            return new RectangleF(x, y, s.Width, s.Height);
        }

        /// <summary>
        /// 文字列を位置指定して描画可能
        /// </summary>
        /// <param name="g"></param>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <param name="brush"></param>
        /// <param name="p"></param>
        /// <param name="alignment"></param>
        public static void DrawString(this Graphics g, string text,
            Font font, Brush brush,
            PointF p, ContentAlignment alignment,
            bool fillBackGround = false,
            Color backColor = default(Color))
        {
            DrawString(g, text, font, brush, p.X, p.Y, alignment, fillBackGround, backColor);
        }

        /// <summary>
        /// 文字列を矩形内に描画可能
        /// </summary>
        /// <param name="g"></param>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <param name="brush"></param>
        /// <param name="rect"></param>
        /// <param name="alignment"></param>
        public static void DrawString(this Graphics g, string text,
            Font font, Brush brush,
            RectangleF rect, ContentAlignment alignment)
        {
            // 参照点
            float xL = rect.X;
            float yT = rect.Y;
            float xC = xL + rect.Width / 2;
            float yC = yT + rect.Height / 2;
            float xR = xL + rect.Width;
            float yB = yT + rect.Height;
            SizeF size = g.MeasureString(text, font);
            // Here the alignment places the text inside the rectangle, unlike the point overload,
            // where it places the text outside the point. TopLeft keeps the rectangle's corner.
            // Example: a 250-wide rectangle at x=1 with 20-wide text, centred, starts at 116.
            switch (alignment)
            {
                case ContentAlignment.TopLeft:
                    break;

                case ContentAlignment.TopCenter:
                    xL = xC - size.Width / 2;
                    break;

                case ContentAlignment.TopRight:
                    xL = xR - size.Width;
                    break;

                case ContentAlignment.MiddleLeft:
                    yT = yC - size.Height / 2;
                    break;

                case ContentAlignment.MiddleCenter:
                    xL = xC - size.Width / 2;
                    yT = yC - size.Height / 2;
                    break;

                case ContentAlignment.MiddleRight:
                    yT = yC - size.Height / 2;
                    break;

                case ContentAlignment.BottomCenter:
                    xL = xC - size.Width / 2;
                    yT = yB - size.Height;
                    break;

                case ContentAlignment.BottomLeft:
                    yT = yB - size.Height;
                    break;

                case ContentAlignment.BottomRight:
                    yT = yB - size.Height;
                    xL = xR - size.Width;
                    break;
            }

            g.DrawString(text, font, brush, xL, yT);
        }
        /// <summary>
        /// 折れ線を描画
        /// </summary>
        /// <param name="g"></param>
        /// <param name="p"></param>
        /// <param name="lines"></param>
        public static void DrawLines(this Graphics g, Pen p, List<PointF> lines)
        {
            // GDI+ DrawLines needs at least two points, so shorter lists are skipped rather than
            // passed on.
            if (lines.Count < 2)
            {
                return;
            }

            // Strokes without the world transform: under one that scales x and y differently, Mono's
            // libgdiplus widens a 0-width pen along the stretched axis instead of keeping one pixel.
            var points = lines.ToArray();
            var state = g.Save();
            using (var m = g.Transform)
            {
                m.TransformPoints(points);
            }
            g.ResetTransform();
            g.DrawLines(p, points);
            g.Restore(state);
        }
        /// <summary>
        /// 折れ線を描画
        /// </summary>
        /// <param name="g"></param>
        /// <param name="p"></param>
        /// <param name="lines"></param>
        public static void DrawLines(this Graphics g, Pen p, PointF[][] lines)
        {
            if (lines == null)
            {
                return;
            }

            foreach (PointF[] line in lines)
            {
                // Null or one-point strips are skipped one by one, so a short trailing strip does
                // not stop the rest.
                if (line == null || line.Length < 2)
                {
                    continue;
                }

                g.DrawLines(p, line);
            }
        }
        /// <summary>
        /// 複数の折れ線を描画する
        /// </summary>
        /// <param name="g"></param>
        /// <param name="p"></param>
        /// <param name="lines"></param>
        public static void DrawLines(this Graphics g, Pen p, List<List<PointF>> lines)
        {
            lines.ForEach(l =>
            {
                // GDI+ DrawLines needs at least two points, so shorter lists are skipped.
                if (l.Count < 2)
                {
                    return;
                }

                g.DrawLines(p, l.ToArray());
            });
        }

        /// <summary>
        /// 複数の折れ線を描画する
        /// </summary>
        /// <param name="g"></param>
        /// <param name="p"></param>
        /// <param name="lines"></param>
        public static void DrawLines(this Graphics g, Pen p, List<List<Point>> lines)
        {
            lines.ForEach(l =>
            {
                if (l.Count < 2)
                {
                    return;
                }

                g.DrawLines(p, l.ToArray());
            });
        }
        /// <summary>
        /// 角丸長方形を描画可能
        /// </summary>
        /// <param name="g"></param>
        /// <param name="pen"></param>
        /// <param name="rect"></param>
        /// <param name="r">角丸度</param>
        public static void DrawRoundRect(this Graphics g,
            Pen pen, Rectangle rect, float r)
        {
            DrawRoundRect(g, pen, rect.X, rect.Y, rect.Width, rect.Height, r);
        }

        /// <summary>
        /// 角丸長方形を描画可能
        /// </summary>
        /// <param name="g"></param>
        /// <param name="pen"></param>
        /// <param name="rect"></param>
        /// <param name="r">角丸度</param>
        public static void DrawRoundRect(this Graphics g,
            Pen pen, RectangleF rect, float r)
        {
            DrawRoundRect(g, pen, rect.X, rect.Y, rect.Width, rect.Height, r);
        }
        /// <summary>
        /// 角丸長方形を描画可能
        /// </summary>
        /// <param name="g"></param>
        /// <param name="pen"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        /// <param name="r">角丸度</param>
        public static void DrawRoundRect(this Graphics g,
            Pen pen, float x, float y, float w, float h, float r)
        {
            // The path is disposed after drawing; CreateRoundRect hands ownership of its path to
            // the caller.
            using (var path = CreateRoundRect(x, y, w, h, r))
            {
                g.DrawPath(pen, path);
            }
        }
        /// <summary>
        /// 角丸長方形を作成
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="r"></param>
        /// <returns></returns>
        public static GraphicsPath CreateRoundRect(Rectangle rect, float r)
        {
            return CreateRoundRect(rect.X, rect.Y, rect.Width, rect.Height, r);
        }
        /// <summary>
        /// 角丸長方形を作成
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="r"></param>
        /// <returns></returns>
        public static GraphicsPath CreateRoundRect(RectangleF rect, float r)
        {
            return CreateRoundRect(rect.X, rect.Y, rect.Width, rect.Height, r);
        }
        /// <summary>
        /// 角丸長方形を作成
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        /// <param name="r"></param>
        /// <returns></returns>
        public static GraphicsPath CreateRoundRect(float x, float y, float w, float h, float r)
        {
            // definition
            const double k = 0.5522847466666668;
            float d = (float)(k * r);

            // create round rect
            GraphicsPath path = new GraphicsPath();
            path.StartFigure();
            // The four corner curves run clockwise from the top-left corner. The straight sides
            // come from the implicit lines joining one curve's end to the next curve's start, and
            // CloseFigure closes the last side.
            path.AddBezier(x, y + r, x, y + r - d, x + r - d, y, x + r, y);
            path.AddBezier(x + w - r, y, x + w - r + d, y, x + w, y + r - d, x + w, y + r);
            path.AddBezier(x + w, y + h - r, x + w, y + h - r + d, x + w - r + d, y + h, x + w - r, y + h);
            path.AddBezier(x + r, y + h, x + r - d, y + h, x, y + h - r + d, x, y + h - r);
            path.CloseFigure();

            return path;
        }
    }
}
