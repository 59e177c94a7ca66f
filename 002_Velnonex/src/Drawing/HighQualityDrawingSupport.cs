using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Velnonex.Drawing {
	/// <summary>
	/// Switches a Graphics to anti-aliased, high-quality drawing for a using block and puts the
	/// previous modes back on Dispose.
	/// </summary>
	public class HighQualityDrawingSupport : IDisposable {
		private Graphics _g;
		private SmoothingMode _smoothing;
		private InterpolationMode _interpolation;
		private PixelOffsetMode _pixelOffset;

		public HighQualityDrawingSupport(Graphics g) {
			_g = g;
			_smoothing = g.SmoothingMode;
			_interpolation = g.InterpolationMode;
			_pixelOffset = g.PixelOffsetMode;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.InterpolationMode = InterpolationMode.HighQualityBicubic;
			g.PixelOffsetMode = PixelOffsetMode.HighQuality;
		}

		public void Dispose() {
			_g.SmoothingMode = _smoothing;
			_g.InterpolationMode = _interpolation;
			_g.PixelOffsetMode = _pixelOffset;
		}
	}
}
