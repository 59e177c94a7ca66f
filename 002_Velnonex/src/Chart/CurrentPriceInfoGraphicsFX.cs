/*
 * Lays out and paints the FX current-price panel. A two-row price band shows bid in the left half
 * and ask in the right. Default layout adds a three-row swap section and a high/low section with
 * times. The constructor builds a rectangle operator that probes _bound and each region, and Paint
 * redraws only the regions that intersect the clip rectangle. All values come from the
 * CurrentPriceInfo set through StartMotion, and nothing is drawn before it is set.
 */
using System.Windows.Forms;
using System.Drawing;
using Sansa;
using Sansa.Drawing;
using Sansa.Runtime;
using Velnonex.Forms;
using Velnonex.Environment;
using Brarevan;
using Brarevan.LocationOperation;
using Velnonex.Data;
using Velnonex.Values;

namespace Velnonex.Chart {
	/// <summary>
	/// The drawing logic for CurrentPriceInfoControl.
	/// </summary>
	/// <remarks>
	/// FX向け描画ロジック
	/// </remarks>
	public class CurrentPriceInfoGraphicsFX : CurrentPriceInfoGraphicsBase {
		/// <summary>
		/// 枠による区切りをどうするか
		/// </summary>
		public enum LayoutT {
			/// <summary>
			/// デフォルト：すべてを枠で区切る
			/// </summary>
			Default,
			/// <summary>
			/// 現在値のみ
			/// </summary>
			PriceOnly,
		}
		
		private LayoutT _layout;
		//--各領域用segment
		private BRect _priceRect;
		private BRect _swapRect;
		private BRect _ohlRect;
		
		/// <summary>
		/// Creates an instance of CurrentPriceInfoGraphicsFX.
		/// </summary>
		/// <param name="control">The drawn control.</param>
		/// <param name="platform">The platform bridge.</param>
		/// <param name="settings">layout settings.</param>
		/// <param name="layout">describes layout.</param>
		public CurrentPriceInfoGraphicsFX(Control control , IPlatformBridge platform , CurrentPriceInfoGraphicsSettings settings , LayoutT layout) : base(control , platform , settings) {
			_layout = layout;
			_priceRect = new BRect();
			_swapRect = new BRect();
			_ohlRect = new BRect();
			// Counts the inset at both top and bottom, matching what CutMargin later removes from
			// each band.
			int verticalMargin = _settings.margin.V * 2;
			RectangleOperatorBuilder rb = new RectangleOperatorBuilder();
			rb.ProbeBRect(_bound).Shrink(3);
			// Price band height with rowPitch 16 and margin 2 is 16 * 2 + 4 = 36 px, taken from
			// the top of _bound after shrinking it by 3.
			rb.SplitTop(_settings.rowPitch.V * 2 + verticalMargin).ProbeBRect(_priceRect).CloseBranch();
			if(_layout == LayoutT.Default) {
				// Default adds a three-row swap band under the price band and leaves the rest for
				// high/low; PriceOnly never probes _swapRect or _ohlRect.
				rb.SplitFixed(SplitDir.Top , _settings.rowPitch.V * 3 + verticalMargin).ProbeBRect(_swapRect).CloseBranch().ProbeBRect(_ohlRect);
			}
			_rectangleOperator = rb.Finish();
		}
		
		public override void Paint(Graphics g , Rectangle clip) {
			if(_data == null) {
				return;
			}
			if(_priceRect.IntersectsWith(ref clip)) {
				PaintPriceAndDiff(g);
			}
			// Swap and high/low are painted only in Default layout, the only layout that positions
			// them.
			if(_layout == LayoutT.Default) {
				if(_swapRect.IntersectsWith(ref clip)) {
					PaintSwap(g);
				}
				if(_ohlRect.IntersectsWith(ref clip)) {
					PaintPrevCloseAndOHL(g);
				}
			}
		}

		private void PaintPriceAndDiff(Graphics g) {
			//デリミタ
			if(_layout == LayoutT.Default) {
				// The separator under the price band is drawn only in Default layout, where other
				// sections follow it.
				DrawHDelimiter(g , _priceRect.Left , _priceRect.Bottom , _priceRect.Width);
			}
			// An empty ask price skips the whole band, bid included.
			if(_data.AskPrice.IsEmpty) return;

			Rectangle rect = CutMargin(_priceRect);
			if(!_data.BidPrice.IsEmpty) {
				// Bid takes the left half and ask the right half of the inset band, both
				// left-aligned in the large font.
				DrawItem(g , _data.BidPrice , new Rectangle(rect.X , rect.Y , rect.Width / 2 , rect.Height) , _settings.bidPriceColor.col , _settings.largeValueFont.F , SplitDir.Left);
			}
			if(!_data.AskPrice.IsEmpty) {
				DrawItem(g , _data.AskPrice , new Rectangle(rect.X + rect.Width / 2 , rect.Y , rect.Width / 2 , rect.Height) , _settings.askPriceColor.col , _settings.largeValueFont.F , SplitDir.Left);
			}
		}
		
		/// <summary>
		/// Signed difference: value 1050 with lastclose 1000 gives "+50", while 980 gives "-20"
		/// because the negative number prints its own minus.
		/// </summary>
		protected string FormatDiff(int value , int lastclose) {
			string sign = ( value >= lastclose ) ? "+" : "";
			return string.Format("{0}{1}" , sign , value - lastclose);
		}

		private void PaintSwap(Graphics g) {
			DrawHDelimiter(g , _swapRect.Left , _swapRect.Bottom , _swapRect.Width);
			Brush brLabel = _settings.labelColor.B;

			Rectangle rect = CutMargin(_swapRect);
			// Each swap line is one row pitch tall; rect.Y moves down one pitch after each line.
			rect.Height = _settings.rowPitch.V;
			g.DrawString("買Swap" , _settings.labelFont.F , brLabel , rect.X , rect.Y);
			if(!_data.LongSwap.IsEmpty) {
				DrawItemNoAnimation(g , _data.LongSwap , rect , _settings.swapColor.col , _settings.valueFont.F , SplitDir.Right);
			}
			rect.Y += _settings.rowPitch.V;

			g.DrawString("売Swap" , _settings.labelFont.F , brLabel , rect.X , rect.Y);
			if(!_data.ShortSwap.IsEmpty) {
				DrawItemNoAnimation(g , _data.ShortSwap , rect , _settings.swapColor.col , _settings.valueFont.F , SplitDir.Right);
			}
			rect.Y += _settings.rowPitch.V;

			g.DrawString("Swapロール" , _settings.labelFont.F , brLabel , rect.X , rect.Y);
			if(!_data.RollStartDate.IsEmpty) {
				Brush br = new SolidBrush(_settings.swapColor.col);
				// The roll period is shown as two month/day dates joined by a hyphen,
				// right-aligned in the label font, whenever RollStartDate is filled.
				DrawClippedString(g , string.Format("{0}-{1}" , BDate.FormatMD(_data.RollStartDate.Value) , BDate.FormatMD(_data.RollEndDate.Value)) , _settings.labelFont.F , br , rect , rect.Y , SplitDir.Right);
				br.Dispose();
			}

		}

		private void PaintPrevCloseAndOHL(Graphics g) {
			Brush brLabel = _settings.labelColor.B;
			Color valueColor = _settings.highLowValueColor.col;
			Color timeColor = _settings.highLowTimeColor.col;

			Rectangle rect = CutMargin(_ohlRect);
			rect.Height = _settings.rowPitch.V;

			//時刻を表示する領域を確保するためにRectangle2つを用意
			Rectangle rect2 = new Rectangle(rect.Right - _settings.timeAreaWidth.V , rect.Y , _settings.timeAreaWidth.V , rect.Height);
			// rect2 takes the rightmost timeAreaWidth of the row for the time, and narrowing rect
			// keeps the right-aligned price clear of it: a 120 px row with timeAreaWidth 40 puts
			// the price in the first 80 px.
			rect.Width -= _settings.timeAreaWidth.V;
			g.DrawString("高値" , _settings.labelFont.F , brLabel , rect.X , rect.Y);
			if(!_data.HighPrice.IsEmpty) {
				// Prices animate on change, while their times are drawn directly in the label
				// font.
				DrawItem(g , _data.HighPrice , rect , valueColor , _settings.valueFont.F , SplitDir.Right);
			}
			if(!_data.HighTime.IsEmpty) {
				DrawItemNoAnimation(g , _data.HighTime , rect2 , timeColor , _settings.labelFont.F , SplitDir.Right);
			}
			rect.Y += _settings.rowPitch.V;
			rect2.Y += _settings.rowPitch.V;

			g.DrawString("安値" , _settings.labelFont.F , brLabel , rect.X , rect.Y);
			if(!_data.LowPrice.IsEmpty) {
				DrawItem(g , _data.LowPrice , rect , valueColor , _settings.valueFont.F , SplitDir.Right);
			}
			if(!_data.LowTime.IsEmpty) {
				DrawItemNoAnimation(g , _data.LowTime , rect2 , timeColor , _settings.labelFont.F , SplitDir.Right);
			}
			rect.Y += _settings.rowPitch.V;
			rect2.Y += _settings.rowPitch.V;

		}

	}


}
