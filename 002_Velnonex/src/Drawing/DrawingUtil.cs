using System;
using System.Drawing;
using System.Globalization;

namespace Velnonex.Drawing {
	public static class DrawingUtil {
		/// <summary>
		/// a at t 0, b at t 1, each channel clamped to 0..255 for t outside.
		/// </summary>
		public static Color ProportionalColor(Color a, Color b, double t) {
			return Color.FromArgb(Channel(a.A, b.A, t), Channel(a.R, b.R, t), Channel(a.G, b.G, t), Channel(a.B, b.B, t));
		}
		private static int Channel(int a, int b, double t) {
			return Math.Max(0, Math.Min(255, ProportionalInt(a, b, t)));
		}
		public static int ProportionalInt(int a, int b, double t) {
			return a + (int)Math.Round((b - a) * t);
		}

		/// <summary>
		/// "" for Empty, the name of a known color, else "#RRGGBB" ("#AARRGGBB" when not opaque).
		/// ParseColor reads all three back.
		/// </summary>
		public static string ColorToString(Color c) {
			if (c.IsEmpty) return "";
			if (c.IsKnownColor) return c.Name;
			return c.A == 255 ? string.Format("#{0:X2}{1:X2}{2:X2}", c.R, c.G, c.B) : string.Format("#{0:X8}", c.ToArgb());
		}
		/// <summary>
		/// Color.Empty for "" and for text that is no color.
		/// </summary>
		public static Color ParseColor(string s) {
			Color c;
			TryParseColor(s, out c);
			return c;
		}
		public static bool TryParseColor(string s, out Color c) {
			c = Color.Empty;
			if (string.IsNullOrEmpty(s)) return false;
			s = s.Trim();
			if (s.StartsWith("#")) {
				uint v;
				if ((s.Length != 7 && s.Length != 9) || !uint.TryParse(s.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v))
					return false;
				c = Color.FromArgb(s.Length == 7 ? (int)(v | 0xFF000000) : (int)v);
				return true;
			}
			Color named = Color.FromName(s);
			if (!named.IsKnownColor) return false;
			c = named;
			return true;
		}

		public static Point RectCenterPoint(Rectangle r) {
			return new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
		}
		public static Rectangle CenterPointToRect(Point center, int width, int height) {
			return new Rectangle(center.X - width / 2, center.Y - height / 2, width, height);
		}
		public static Rectangle InflateRect(Rectangle r, int d) {
			r.Inflate(d, d);
			return r;
		}
		/// <summary>
		/// GDI COLORREF: 0x00BBGGRR.
		/// </summary>
		public static uint ToCOLORREF(Color c) {
			return (uint)(c.R | (c.G << 8) | (c.B << 16));
		}
	}
}
