using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Brarevan {
    /// <summary>
    /// Text drawn at a point with the given alignment. "Middle" methods centre the text
    /// vertically on y; the ref x variants move x past the drawn text (rightwards for
    /// MiddleLeft and ToRight, leftwards for MiddleRight).
    /// </summary>
    public static class DrawStringUtil {
        private static StringFormat Format(StringAlignment h, StringAlignment v) {
            StringFormat f = new StringFormat(StringFormatFlags.NoWrap);
            f.Alignment = h;
            f.LineAlignment = v;
            return f;
        }
        private static readonly StringFormat _middleCenter = Format(StringAlignment.Center, StringAlignment.Center);
        private static readonly StringFormat _middleLeft = Format(StringAlignment.Near, StringAlignment.Center);
        private static readonly StringFormat _middleRight = Format(StringAlignment.Far, StringAlignment.Center);

        private static int Width(Graphics g, string s, Font f) {
            return (int)Math.Ceiling(g.MeasureString(s, f).Width);
        }

        public static void MiddleCenter(Graphics g, string s, Font f, Brush b, int x, int y) {
            g.DrawString(s, f, b, x, y, _middleCenter);
        }
        public static void MiddleRight(Graphics g, string s, Font f, Brush b, int x, int y) {
            g.DrawString(s, f, b, x, y, _middleRight);
        }
        public static void MiddleRight(Graphics g, string s, Font f, Brush b, ref int x, int y) {
            g.DrawString(s, f, b, x, y, _middleRight);
            x -= Width(g, s, f);
        }
        public static void MiddleLeft(Graphics g, string s, Font f, Brush b, int x, int y) {
            g.DrawString(s, f, b, x, y, _middleLeft);
        }
        public static void MiddleLeft(Graphics g, string s, Font f, Brush b, ref int x, int y) {
            g.DrawString(s, f, b, x, y, _middleLeft);
            x += Width(g, s, f);
        }
        /// <summary>
        /// Left edge of r, centred on its height, cut at r.
        /// </summary>
        public static void MiddleLeft(Graphics g, string s, Font f, Brush b, Rectangle r) {
            g.DrawString(s, f, b, r, _middleLeft);
        }
        /// <summary>
        /// Top-left at (x, y); x moves to the right end of the text.
        /// </summary>
        public static void ToRight(Graphics g, string s, Font f, Brush b, ref int x, int y) {
            g.DrawString(s, f, b, x, y);
            x += Width(g, s, f);
        }
        /// <summary>
        /// Like MiddleLeft, with the text cut at x + width.
        /// </summary>
        public static void MiddleLeftWithClip(Graphics g, string s, Font f, Brush b, int x, int y, int width) {
            if (width <= 0) return;
            float h = f.GetHeight(g);
            g.DrawString(s, f, b, new RectangleF(x, y - h / 2, width, h), _middleLeft);
        }
        /// <summary>
        /// Top of the text at y, left edge at x, drawn only inside clip.
        /// </summary>
        public static void Clipped(Graphics g, string s, Font f, Brush b, Rectangle clip, int x, int y) {
            Clipped(g, s, f, b, clip, x, y, LRAlign.Left);
        }
        /// <summary>
        /// Top of the text at y; x is its left edge, centre or right edge as align says.
        /// </summary>
        public static void Clipped(Graphics g, string s, Font f, Brush b, Rectangle clip, int x, int y, LRAlign align) {
            Region old = g.Clip;
            g.SetClip(clip, CombineMode.Intersect);
            if (align != LRAlign.Left) {
                int w = Width(g, s, f);
                x -= align == LRAlign.Center ? w / 2 : w;
            }
            g.DrawString(s, f, b, x, y);
            g.Clip = old;
            old.Dispose();
        }
        /// <summary>
        /// (x, y) is the given corner of the text's box.
        /// </summary>
        public static void OnCorner(Graphics g, string s, Font f, Brush b, int x, int y, Corners c) {
            SizeF sz = g.MeasureString(s, f);
            float left = (c == Corners.TopRight || c == Corners.BottomRight) ? x - sz.Width : x;
            float top = (c == Corners.BottomLeft || c == Corners.BottomRight) ? y - sz.Height : y;
            g.DrawString(s, f, b, left, top);
        }

        public static float GetFontHeight(Font f, Graphics g) {
            return f.GetHeight(g);
        }
        public static int GetFontHeightAsInt(Font f, Graphics g) {
            return (int)Math.Ceiling(f.GetHeight(g));
        }
    }
}
