/*
 * Maps an indicator name to a special painter and implements the cloud painter, which fills the
 * band between two indicator lines one candle slot at a time. AddElement picks out the two span
 * lines by their definition id, and CheckComplete must confirm that both were found. Draw then
 * reads both values at the previous and current chart positions and turns them into pixel y
 * through the chart's price translator. It fills the space between them with GDI regions and
 * finally strokes both lines on top.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

using Velnonex.Data;
using Velnonex.Values;
using Velnonex.Common;
using Velnonex.Forms;
using Velnonex.Drawing;

namespace Velnonex.Chart {
	internal static class SpecialIndicatorPaintLib {
		static SpecialIndicatorPaintLib() {
		}
		/// <summary>
		/// Only these two names are recognised; any other name, null included, throws
		/// VelnonexException with the name in its message.
		/// </summary>
		public static ISpecialIndicatorPaint GetFromName(string name) {
			if (name=="一目均衡表の雲")
				return new IchimokuKumo();
			if (name=="パラボリック")
				return new ParabolicDrawing();
			throw new VelnonexException(string.Format("{0} は不適切です", name));
		}
	}

	public class IchimokuKumo : ISpecialIndicatorPaint {
		private RuntimeIndicatorElement _spanA, _spanB;
		public IchimokuKumo() {
			_spanA = null;
			_spanB = null;
		}
		public void Dispose() {
		}
		public string Name {
			get {
				return "一目均衡表の雲";
			}
		}
		/// <summary>
		/// Elements whose id matches neither span are ignored, and a later element with the same id
		/// replaces the earlier one.
		/// </summary>
		public void AddElement(RuntimeIndicatorElement element, IndicatorDefinition.Element source) {
			string t = source.id.ParseOptionalString("");
			if (t=="先行スパンＡ")
				_spanA = element;
			else if (t=="先行スパンＢ")
				_spanB = element;
		}
		public void CheckComplete() {
			if (_spanA==null || _spanB==null)
				throw new VelnonexException("先行スパンが登録されていません");
		}
		public bool IsAssociated(RuntimeIndicatorElement element) {
			return _spanA==element || _spanB==element;
		}
		public void Draw(IChartDataSource data, ChartDrawing chart, Graphics g, ref CHARTPOSITION position, ref CHARTPOSITION left, int x) {
			// Nothing is drawn for this slot when a value at either end is NaN or there is no
			// price translator.
			if (!_spanA.Visible || !_spanB.Visible)
				return; //either of the lines is hidden
			AbstractStockProfile prof = data.Stock.Profile;
			double a = data.GetIndicatorValue(_spanA, position);
			double b = data.GetIndicatorValue(_spanB, position);
			if (double.IsNaN(a) || double.IsNaN(b))
				return;
			double la = data.GetIndicatorValue(_spanA, left);
			double lb = data.GetIndicatorValue(_spanB, left);
			if (double.IsNaN(la) || double.IsNaN(lb))
				return;
			LinearTranslator price_translator = chart.ChartScaleInfo.PriceTranslator;
			if (price_translator==null)
				return;

			int packetWidth = chart.ChartDrawingSettings.candlePitch;
			int halfWidth = packetWidth/2;
			// The segment spans exactly one candle pitch and ends halfWidth right of x; with
			// candlePitch 9 and x=100, halfWidth is 4, x1 is 95 and x2 is 104.
			int x1 = x-packetWidth+halfWidth, x2 = x+halfWidth;
			int ly = (int)price_translator.Translate(prof.ToSystemPriceD(la));
			int lb_y = (int)price_translator.Translate(prof.ToSystemPriceD(lb));
			int py = (int)price_translator.Translate(prof.ToSystemPriceD(a));
			int pb_y = (int)price_translator.Translate(prof.ToSystemPriceD(b));

			// Each fill colour is its line's pen colour blended halfway toward the chart's default
			// background, so the cloud is paler than its border lines.
			Color rose_col = DrawingUtil.ProportionalColor(_spanA.BPenStyle.color, VelnonexRoot.FixedPreferences.Chart.DefaultBackColor, 0.5);
			Color green_col = DrawingUtil.ProportionalColor(_spanB.BPenStyle.color, VelnonexRoot.FixedPreferences.Chart.DefaultBackColor, 0.5);

			// Points run left-A, right-A, right-B, left-B, so the quad's outline does not cross
			// itself; equal values at both ends take this rose branch.
			if (la>=lb && a>=b) { //normal kumo
				PaintKumo(g, rose_col, x1, ly, x2, py, x2, pb_y, x1, lb_y);
			}
			else if (la<=lb && a<=b) { //green kumo
				PaintKumo(g, green_col, x1, lb_y, x2, pb_y, x2, py, x1, ly);
			}
			else { //crossing
				// The lines swap order inside the slot, so the crossing is placed by the share of
				// the left gap in the total gap: gaps of 10 and 30 pixels give rate 0.25, putting
				// ax a quarter pitch right of x1 and ay at 0.25*py + 0.75*ly.
				double rate = (double)Math.Abs(ly-lb_y)/(Math.Abs(ly-lb_y) + Math.Abs(py-pb_y));
				int ax = x2-(int)(chart.ChartDrawingSettings.candlePitch*(1-rate));
				int ay = (int)(py*rate + ly*(1-rate));
				// Two triangles meet at the crossing point, and the left one takes the colour of
				// the order at the left end.
				if (la>=lb) { //currently normal
					PaintKumo3(g, rose_col, ax, ay, x1, ly, x1, lb_y); //left rose
					PaintKumo3(g, green_col, ax, ay, x2, pb_y, x2, py); //right green
				}
				else { //currently green
					PaintKumo3(g, green_col, ax, ay, x1, lb_y, x1, ly); //left green
					PaintKumo3(g, rose_col, ax, ay, x2, py, x2, pb_y); //right rose
				}
			}
			// Both span lines are stroked after the fill so they stay visible over it.
			g.DrawLine(_spanA.BPenStyle.Pen, x1, ly, x2, py);
			g.DrawLine(_spanB.BPenStyle.Pen, x1, lb_y, x2, pb_y);
		}
		/// <summary>
		/// Fills a four-point polygon through GDI: it takes the HDC from the Graphics, builds a
		/// region and a solid brush, fills, deletes both GDI objects and releases the HDC. The
		/// Graphics must not be drawn on between GetHdc and ReleaseHdc.
		/// </summary>
		private void PaintKumo(Graphics g, Color col, int x0, int y0, int x1, int y1, int x2, int y2, int x3, int y3) {
			nint hdc = g.GetHdc();
			Win32.POINT[] pts= new Win32.POINT[4];
			pts[0].x = x0;
			pts[0].y = y0;
			pts[1].x = x1;
			pts[1].y = y1;
			pts[2].x = x2;
			pts[2].y = y2;
			pts[3].x = x3;
			pts[3].y = y3;
			nint rgn = Win32.CreatePolygonRgn(pts, 4, 2);
			nint brush = Win32.CreateSolidBrush(Win32.ToCOLORREF(col));
			Win32.FillRgn(hdc, rgn, brush);
			Win32.DeleteObject(brush);
			Win32.DeleteObject(rgn);
			g.ReleaseHdc(hdc);
		}
		/// <summary>
		/// Triangle form of PaintKumo, used for the two halves of a slot where the lines cross.
		/// </summary>
		private void PaintKumo3(Graphics g, Color col, int x0, int y0, int x1, int y1, int x2, int y2) {
			nint hdc = g.GetHdc();
			Win32.POINT[] pts = new Win32.POINT[3];
			pts[0].x = x0;
			pts[0].y = y0;
			pts[1].x = x1;
			pts[1].y = y1;
			pts[2].x = x2;
			pts[2].y = y2;
			nint rgn = Win32.CreatePolygonRgn(pts, 3, 2);
			nint brush = Win32.CreateSolidBrush(Win32.ToCOLORREF(col));
			Win32.FillRgn(hdc, rgn, brush);
			Win32.DeleteObject(brush);
			Win32.DeleteObject(rgn);
			g.ReleaseHdc(hdc);
		}
	}
}
