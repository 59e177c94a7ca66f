using System;
using System.Drawing;
using Velnonex.Chart;

namespace Velnonex.Drawing {
	/// <summary>
	/// Pen of an indicator line. GDI+ measures the width in display units on the printer too, so
	/// both drawing modes use the same pen.
	/// </summary>
	public class PolyPen : IDisposable {
		private Pen _pen;

		public PolyPen(BPenStyle style, ChartDrawingMode mode) {
			_pen = new Pen(style.color, style.width);
			if (style.dash == BPenStyle.DashStyle.Dot) _pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
		}

		public void DrawLine(Graphics g, int x1, int y1, int x2, int y2) {
			g.DrawLine(_pen, x1, y1, x2, y2);
		}

		public void Dispose() {
			_pen.Dispose();
		}
	}
}
