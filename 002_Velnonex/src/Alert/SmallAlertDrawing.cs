/*
 * Renders one price alert as a rounded frame split into four areas: time, title, stock name and
 * price. As the animation step grows, the price fades in from the background color and slides
 * upward. SmallAlertDrawingSettings supplies sizes, fonts and colors with defaults. SetContent
 * stores the data and loads those settings, SetBound computes the sub-rectangles from them, and
 * Draw is called once per frame. SetContent has to run before SetBound, because the layout reads
 * the settings it loads.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Velnonex.Drawing;
using Brarevan;
using Brarevan.LocationOperation;
using Velnonex.Values;
using Velnonex.Data;
using Poderosa;

namespace Velnonex.Alert {
	public class SmallAlertDrawingSettings : DrawingSettingsBase {
		public DSInt titleAreaHeight;
		public DSInt stockAreaHeight;
		public DSInt timeAreaWidth;
		public DSInt titleAreaWidth;
		public DSInt stockAreaWidth;
		public DSFont stockFont;
		public DSFont labelFont;
		public DSFont numberFont;
		public DSInt numberFontYOffset;
		public DSBrush backColor;
		public DSPenStyle frameColor;
		public DSPenStyle delimiterColor;
		public DSBrush labelColor;
		public DSBrush numberColor;

		public SmallAlertDrawingSettings(string id) : base(id) {
		}

		/// <summary>
		/// Registers each element under a name with its default value; the fields hold the returned
		/// handles.
		/// </summary>
		protected override void CreateElements() {
			titleAreaHeight = DefinePositiveInt("titleAreaHeight", 36);
			stockAreaHeight = DefinePositiveInt("stockAreaHeight", 56);
			timeAreaWidth = DefinePositiveInt("timeAreaWidth", 64);
			titleAreaWidth = DefinePositiveInt("titleAreaWidth", 240);
			stockAreaWidth = DefinePositiveInt("stockAreaWidth", 96);
			stockFont = DefineFont("stockFont", "ＭＳ ゴシック" , 16f);
			labelFont = DefineFont("labelFont", "ＭＳ ゴシック" , 10.5f);
			numberFont = DefineFont("numberFont", "OCR A Std" , 18f);
			numberFontYOffset = DefineInt("numberFontYOffset", -4);
			backColor = DefineBrush("backColor",		Color.Black);
			frameColor= DefinePenStyle("frameColor", Color.DarkOliveGreen, BPenStyle.DashStyle.Dot, 1);
			delimiterColor = DefinePenStyle("delimiterColor", Color.DarkOliveGreen, BPenStyle.DashStyle.Dot, 1);

			labelColor = DefineBrush("labelColor",	Color.White);
			numberColor= DefineBrush("numberColor", Color.Gold);

		}
	}

	public class SmallAlertDrawing {
		/// <summary>
		/// Frames run from 0 to 11; the dialog stops its timer once its step reaches this value.
		/// </summary>
		public const int MaxAnimationStep = 12;

		private SmallAlertDrawingSettings _settings;
		private SubSettings _subSettings;

		private BTime _time;
		private string _title;
		private Stock _stock;
		private int _price;

		public SmallAlertDrawing() {
		}

		public void SetContent(Stock stock, BTime time, string title, int price) {
			_stock = stock;
			_time = time;
			_title = title;
			_price = price;
			_settings = AlertPlugin.Instance.Preference.SmallAlertDrawingSettings;
		}

		public void SetBound(Rectangle rect) {
			CreateSubSettings(rect);
		}

		/// <summary>
		/// Expects step in 0 to MaxAnimationStep - 1 and reads the layout built by SetBound, so
		/// both SetContent and SetBound must come first.
		/// </summary>
		public void Draw(Graphics g, int step) {
			try {
				int diagonalOffset = 3;
				Pen frame = _settings.delimiterColor.P;
				Pen delimiter = _settings.delimiterColor.P;

				RoundRectUtil.Draw(g, delimiter, _subSettings.frameRect.Value, 4);
				Rectangle r = _subSettings.timeRect.Value;
				// The separator lines stop diagonalOffset pixels short of the rounded frame's
				// corners.
				g.DrawLine(frame, r.Right, r.Top + diagonalOffset    , r.Right, r.Bottom - diagonalOffset);
				g.DrawLine(frame, r.Left + diagonalOffset   , r.Bottom, r.Right, r.Bottom);
				r = _subSettings.titleRect.Value;
				g.DrawLine(frame, r.Left  , r.Bottom, r.Right  - diagonalOffset, r.Bottom);

				DrawStringUtil.MiddleCenter(g, BTime.FormatHHMM(_time), _settings.labelFont.F, _settings.labelColor.B, _subSettings.timeRect.CenterX, _subSettings.timeRect.CenterY);
				DrawStringUtil.MiddleLeft(g, _title, _settings.labelFont.F, _settings.labelColor.B, _subSettings.titleRect.Value);
				DrawStringUtil.MiddleLeft(g, _stock.Profile.Name, _settings.stockFont.F, _settings.labelColor.B, _subSettings.stockRect.Value);

				string price = _stock.Profile.FormatPrice(_price);
				SizeF sizePrice = g.MeasureString(price, _settings.numberFont.F);
				// The blend fraction is step / 12: frame 0 is exactly the background color, so the
				// price is invisible; frame 6 is halfway; frame 11 is 11/12 of the way to the
				// number color.
				Brush pb = new SolidBrush(DrawingUtil.ProportionalColor(_settings.backColor.col, _settings.numberColor.col, step / 12.0));

				// The price starts 11 pixels below vertical center at frame 0 and rises one pixel
				// per frame until it is centered at frame 11.
				int priceYOffset = (_subSettings.priceRect.CenterY - (int)(sizePrice.Height / 2)) + 11 - step;
				g.DrawString(price, _settings.numberFont.F, pb, _subSettings.priceRect.Left, priceYOffset);
				// The brush is created on each call, so it is released here.
				pb.Dispose();

			}
			catch (Exception ex) {
				// Failures while painting, such as a null stock when SetContent was skipped, are
				// reported here instead of escaping the paint handler.
				RuntimeUtil.ReportException(ex);
			}
		}

		/// <summary>
		/// Replaces the layout on every call. The chain splits a titleAreaHeight strip off the top
		/// and divides it at timeAreaWidth into time and title areas. It then divides the remainder
		/// at stockAreaWidth into stock and price areas.
		/// </summary>
		private void CreateSubSettings(Rectangle rect) {
			_subSettings = new SubSettings();
			_subSettings.frameRect.Set(rect);

			RectOp builder = new RectangleOperatorBuilder().
				SplitFixed(SplitDir.Top, _settings.titleAreaHeight.V).
				SplitFixed(SplitDir.Left, _settings.timeAreaWidth.V).
				ProbeBRect(_subSettings.timeRect).
				CloseBranch().
				ProbeBRect(_subSettings.titleRect).
				CloseBranch().
				SplitFixed(SplitDir.Left, _settings.stockAreaWidth.V).
				ProbeBRect(_subSettings.stockRect).
				CloseBranch().
				ProbeBRect(_subSettings.priceRect).
				Finish();
			// Applying the chain to the frame rectangle fills the probed BRects, which Draw reads
			// afterwards.
			builder.Rect(_subSettings.frameRect.Value);
		}

		/// <summary>
		/// Holds the frame and the four computed areas that Draw reads.
		/// </summary>
		class SubSettings {
			public BRect frameRect;
			public BRect stockRect;
			public BRect timeRect;
			public BRect titleRect;
			public BRect priceRect;

			public SubSettings() {
				frameRect = new BRect();
				stockRect = new BRect();
				timeRect = new BRect();
				titleRect = new BRect();
				priceRect = new BRect();
			}
		}
	}
}
