using System.Drawing;
using Velnonex.Forms;

namespace Velnonex.Chart {
	/// <summary>
	/// パラボリック(SAR)を線でなく、足ごとの点で描く。定義の要素のすべてを点で描く。
	/// </summary>
	public class ParabolicDrawing : ISpecialIndicatorPaint {
		private System.Collections.Generic.List<RuntimeIndicatorElement> _elements = new System.Collections.Generic.List<RuntimeIndicatorElement>();

		public string Name {
			get { return "パラボリック"; }
		}
		public void AddElement(RuntimeIndicatorElement element, IndicatorDefinition.Element source) {
			_elements.Add(element);
		}
		public bool IsAssociated(RuntimeIndicatorElement element) {
			return _elements.Contains(element);
		}
		public void CheckComplete() {
			if (_elements.Count==0)
				throw new VelnonexException("パラボリックの要素が登録されていません");
		}
		public void Draw(IChartDataSource data, ChartDrawing chart, Graphics g, ref CHARTPOSITION position, ref CHARTPOSITION left, int x) {
			LinearTranslator tr = chart.ChartScaleInfo.PriceTranslator;
			if (tr==null)
				return;
			int cx = x + chart.ChartDrawingSettings.candlePitch/2;
			foreach (RuntimeIndicatorElement e in _elements) {
				if (!e.Visible)
					continue;
				double v = data.GetIndicatorValue(e, position);
				if (double.IsNaN(v))
					continue;
				int y = (int)tr.Translate(data.Stock.Profile.ToSystemPriceD(v));
				using (Brush b = new SolidBrush(e.BPenStyle.color))
					g.FillEllipse(b, cx - 2, y - 2, 4, 4);
			}
		}
		public void Dispose() {
		}
	}
}
