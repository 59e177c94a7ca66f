using System.Drawing;
using Velnonex.Drawing;

namespace Velnonex.Chart {
	/// <summary>
	/// ローソク足チャート(ChartDrawing)の描画設定。キーは設定ファイルに保存される名前なので変えないこと。
	/// </summary>
	public class ChartDrawingSettings : DrawingSettingsBase {
		/// <summary>
		/// リアルタイムチャートでのチャート部分の表示。layoutStyleIにintで保存する。
		/// </summary>
		public enum LayoutStyle {
			Normal,
			None
		}

		public DSInt layoutStyleI;

		public DSBrush candleColor, highlightCandleColor, volumeGraphColor, spreadColor, fushiColor, splitColor;
		public DSBrush priceLabelColor, timeLabelColor, volumeLabelColor, defaultPrinterBrush, warningColor;
		public DSBrush stockCodeColor, stockNameColor, stickyBackColor, stickyTextColor;
		public DSBrush freeLineColor, hoveredFreeLineColor, alertCrossingFreeLineColor, alertCrossingHoveredFreeLineColor;

		public DSPenStyle priceLineStyle, timeLineStyle, volumeLineStyle, oscillatorScalePen;
		public DSPenStyle mousePriceLineStyle, mouseTimeLineStyle, creditLongPen, creditShortPen;

		public DSFont priceLabelFont, timeLabelFont, volumeLabelFont, oscillatorScaleFont, stockInfoFont, stockBoxFont, stickyFont;

		public DSInt candleWidth, candleSpacing, priceLabelWidth, timeLabelHeight, volumeAreaHeight;
		public DSInt priceScaleUnitInPixel, volumeScaleUnitInPixel, oscillatorDefaultHeight, oscillatorMargin, detailedStockInfoX;

		public ChartDrawingSettings(string id) : base(id) {
		}

		//足と足の間隔(ピクセル)。幅5、間隔2なら7
		public int candlePitch {
			get {
				return candleWidth.V + candleSpacing.V;
			}
		}

		public LayoutStyle layoutStyle {
			get {
				return (LayoutStyle)layoutStyleI.V;
			}
			set {
				layoutStyleI.UnderlyingItem.AsInt().Value = (int)value;
			}
		}

		protected override void CreateElements() {
			layoutStyleI = DefineInt("layoutStyle", (int)LayoutStyle.Normal);

			candleColor = DefineBrush("candleColor", Color.White);
			highlightCandleColor = DefineBrush("highlightCandleColor", Color.Yellow);
			volumeGraphColor = DefineBrush("volumeGraphColor", Color.FromArgb(0, 128, 192));
			spreadColor = DefineBrush("spreadColor", Color.Gray);
			fushiColor = DefineBrush("fushiColor", Color.Orange);
			splitColor = DefineBrush("splitColor", Color.Magenta);
			priceLabelColor = DefineBrush("priceLabelColor", Color.Silver);
			timeLabelColor = DefineBrush("timeLabelColor", Color.Silver);
			volumeLabelColor = DefineBrush("volumeLabelColor", Color.Silver);
			defaultPrinterBrush = DefineBrush("defaultPrinterBrush", Color.Black);
			warningColor = DefineBrush("warningColor", Color.Red);
			stockCodeColor = DefineBrush("stockCodeColor", Color.Yellow);
			stockNameColor = DefineBrush("stockNameColor", Color.White);
			stickyBackColor = DefineBrush("stickyBackColor", Color.FromArgb(255, 255, 192));
			stickyTextColor = DefineBrush("stickyTextColor", Color.Black);
			freeLineColor = DefineBrush("freeLineColor", Color.Cyan);
			hoveredFreeLineColor = DefineBrush("hoveredFreeLineColor", Color.Cyan);
			alertCrossingFreeLineColor = DefineBrush("alertCrossingFreeLineColor", Color.Orange);
			alertCrossingHoveredFreeLineColor = DefineBrush("alertCrossingHoveredFreeLineColor", Color.Orange);

			priceLineStyle = DefinePenStyle("priceLineStyle", Color.FromArgb(64, 64, 64), BPenStyle.DashStyle.Dot, 1);
			timeLineStyle = DefinePenStyle("timeLineStyle", Color.FromArgb(64, 64, 64), BPenStyle.DashStyle.Dot, 1);
			volumeLineStyle = DefinePenStyle("volumeLineStyle", Color.FromArgb(64, 64, 64), BPenStyle.DashStyle.Dot, 1);
			oscillatorScalePen = DefinePenStyle("oscillatorScalePen", Color.Gray, BPenStyle.DashStyle.Dot, 1);
			mousePriceLineStyle = DefinePenStyle("mousePriceLineStyle", Color.Gray, BPenStyle.DashStyle.Solid, 1);
			mouseTimeLineStyle = DefinePenStyle("mouseTimeLineStyle", Color.Gray, BPenStyle.DashStyle.Solid, 1);
			creditLongPen = DefinePenStyle("creditLongPen", Color.Red, BPenStyle.DashStyle.Solid, 1);
			creditShortPen = DefinePenStyle("creditShortPen", Color.Lime, BPenStyle.DashStyle.Solid, 1);

			priceLabelFont = DefineFont("priceLabelFont", DSFont.GenericFontName, 9);
			timeLabelFont = DefineFont("timeLabelFont", DSFont.GenericFontName, 9);
			volumeLabelFont = DefineFont("volumeLabelFont", DSFont.GenericFontName, 9);
			oscillatorScaleFont = DefineFont("oscillatorScaleFont", DSFont.GenericFontName, 9);
			stockInfoFont = DefineFont("stockInfoFont", DSFont.GenericFontName, 9);
			stockBoxFont = DefineFont("stockBoxFont", DSFont.GenericFontName, 11);
			stickyFont = DefineFont("stickyFont", DSFont.GenericFontName, 9);

			candleWidth = DefinePositiveInt("candleWidth", 5);
			candleSpacing = DefineInt("candleSpacing", 2);
			priceLabelWidth = DefinePositiveInt("priceLabelWidth", 64);
			timeLabelHeight = DefinePositiveInt("timeLabelHeight", 16);
			volumeAreaHeight = DefineInt("volumeAreaHeight", 80);
			priceScaleUnitInPixel = DefinePositiveInt("priceScaleUnitInPixel", 40);
			volumeScaleUnitInPixel = DefinePositiveInt("volumeScaleUnitInPixel", 20);
			oscillatorDefaultHeight = DefineInt("oscillatorDefaultHeight", 100);
			oscillatorMargin = DefineInt("oscillatorMargin", 8);
			detailedStockInfoX = DefineInt("detailedStockInfoX", 300);
		}
	}
}
