using System;
using System.Drawing;
using Velnonex.Chart;

namespace Velnonex.Drawing {
	/// <summary>
	/// A line's color, dash, width and visibility, kept in preferences as text
	/// "color;dash;width" with ";hidden" appended when not visible, e.g. "Red;Dot;2". The Pen is
	/// made on first read of Pen and disposed by Clear.
	/// </summary>
	public struct BPenStyle {
		public enum DashStyle {
			Solid,
			Dot
		}

		public Color color;
		public DashStyle dash;
		public int width;
		public bool visible;
		private Pen _pen;

		public BPenStyle(Color c, DashStyle d, int w) {
			color = c;
			dash = d;
			width = w;
			visible = true;
			_pen = null;
		}

		public Pen Pen {
			get {
				if (_pen == null) {
					_pen = new Pen(color, width);
					if (dash == DashStyle.Dot) _pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
				}
				return _pen;
			}
		}
		public void Clear() {
			if (_pen != null) _pen.Dispose();
			_pen = null;
		}

		/// <summary>
		/// The same style one pixel wider, with its own Pen.
		/// </summary>
		public BPenStyle Bolder() {
			BPenStyle r = new BPenStyle(color, dash, width + 1);
			r.visible = visible;
			return r;
		}

		public PolyPen CreatePolyPen(ChartDrawingMode mode) {
			return new PolyPen(this, mode);
		}

		public override string ToString() {
			return string.Format("{0};{1};{2}{3}", DrawingUtil.ColorToString(color), dash, width, visible ? "" : ";hidden");
		}
		/// <summary>
		/// Reads the form ToString writes. Parts that are missing or unreadable keep the defaults
		/// Solid, width 1, visible.
		/// </summary>
		public static BPenStyle Parse(string value) {
			string[] toks = (value ?? "").Split(';');
			BPenStyle r = new BPenStyle(DrawingUtil.ParseColor(toks[0]), DashStyle.Solid, 1);
			for (int i = 1; i < toks.Length; i++) {
				string t = toks[i].Trim();
				int w;
				if (t == "hidden")
					r.visible = false;
				else if (int.TryParse(t, out w))
					r.width = Math.Max(1, w);
				else if (t == "Dot")
					r.dash = DashStyle.Dot;
			}
			return r;
		}
	}
}
