/*
 * Lays out and paints the stock or futures current-price panel. Default layout has a price band
 * with current price, its time and the change from the previous close. Below it are two bands
 * split in half: volume figures beside previous close, open, high and low, then best ask/bid
 * beside credit balances. VolumeAndCredit omits the price band, and PriceOnly keeps only it. The
 * constructor builds the regions once, and Paint redraws each region that intersects the clip from
 * the CurrentPriceInfo set by StartMotion; Mode picks the credit rows.
 */
using System;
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

using Velnonex.Drawing;
using Velnonex.Values;

namespace Velnonex.Chart {
	/// <summary>
	/// The drawing logic for CurrentPriceInfoControl.
	/// </summary>
	/// <remarks>
	/// 株式向け描画ロジック
	/// 
	/// 前日比情報は別途描画します。
	/// </remarks>
	public class CurrentPriceInfoGraphicsST : CurrentPriceInfoGraphicsBase {
		/// <summary>
		/// 枠による区切りをどうするか
		/// </summary>
		public enum LayoutT {
			/// <summary>
			/// デフォルト：すべてを枠で区切る
			/// </summary>
			Default,
			/// <summary>
			/// 現在値以外
			/// </summary>
			VolumeAndCredit,
			/// <summary>
			/// 現在値のみ
			/// </summary>
			PriceOnly,
		}
		/// <summary>
		/// 表示モード
		/// </summary>
		public enum ModeT {
			/// <summary>
			/// 国内株
			/// </summary>
			Stock,
			/// <summary>
			/// 先物
			/// </summary>
			Future,
		}

		private LayoutT _layout;
		/// <summary>
		/// Starts as Stock, the enum's first value; it is set through Mode and read only by
		/// PaintCredits.
		/// </summary>
		private ModeT _mode;
		//--各領域用segment
		private BRect _priceRect;
		private BRect _volumeRect;
		private BRect _ohlRect;
		private BRect _bidAskRect;
		private BRect _creditRect;
		
		/// <summary>
		/// Creates an instance of CurrentPriceInfoGraphicsST.
		/// </summary>
		/// <param name="control">The drawn control.</param>
		/// <param name="platform">The platform bridge.</param>
		/// <param name="settings">layout settings.</param>
		/// <param name="layout">describes layout.</param>
		public CurrentPriceInfoGraphicsST(Control control , IPlatformBridge platform , CurrentPriceInfoGraphicsSettings settings , LayoutT layout) : base(control , platform , settings) {
			_layout = layout;
			_priceRect = new BRect();
			_volumeRect = new BRect();
			_ohlRect = new BRect();
			_bidAskRect = new BRect();
			_creditRect = new BRect();
			// Counts the inset on both top and bottom of each band, matching what CutMargin
			// removes.
			int verticalMargin = _settings.margin.V * 2;
			RectangleOperatorBuilder rb = new RectangleOperatorBuilder();
			rb.ProbeBRect(_bound).Shrink(3);
			if(_layout == LayoutT.Default || _layout == LayoutT.PriceOnly) {
				// Two rows tall: rowPitch 16 and margin 2 give 36 px.
				rb.SplitTop(_settings.rowPitch.V * 2 + verticalMargin).ProbeBRect(_priceRect).CloseBranch();
			}
			if(_layout == LayoutT.Default || _layout == LayoutT.VolumeAndCredit) {
				// A four-row band (68 px with the same numbers) is split half and half into volume
				// and previous close/open/high/low, then a two-row band (36 px) into best ask/bid
				// and credit; the heights match the four rows of the price-history region and the
				// two rows of ask and bid.
				rb.SplitFixed(SplitDir.Top , _settings.rowPitch.V * 4 + verticalMargin).SplitRatio(SplitDir.Left , 0.5f , 80).ProbeBRect(_volumeRect).CloseBranch().ProbeBRect(_ohlRect).CloseBranch().SplitFixed(SplitDir.Top , _settings.rowPitch.V * 2 + verticalMargin).SplitRatio(SplitDir.Left , 0.5f , 80).ProbeBRect(_bidAskRect).CloseBranch().ProbeBRect(_creditRect).CloseBranch();
			}
			_rectangleOperator = rb.Finish();
		}

		public ModeT Mode {
			get {
				return _mode;
			}
			set {
				_mode = value;
			}
		}
		public override void Paint(Graphics g , Rectangle clip) {
			if(_data == null) {
				return;
			}
			// Each region is repainted only when it meets the clip, so a partial invalidate
			// redraws just the affected sections.
			if(_priceRect.IntersectsWith(ref clip)) {
				PaintPriceAndDiff(g);
			}
			if(_volumeRect.IntersectsWith(ref clip)) {
				PaintVolumes(g);
			}
			if(_ohlRect.IntersectsWith(ref clip)) {
				PaintPrevCloseAndOHL(g);
			}
			if(_bidAskRect.IntersectsWith(ref clip)) {
				PaintBestBidAsk(g);
			}
			if(_creditRect.IntersectsWith(ref clip)) {
				PaintCredits(g);
			}
		}

		private void PaintPriceAndDiff(Graphics g) {
			//デリミタ
			if(_layout == LayoutT.Default) {
				DrawHDelimiter(g , _priceRect.Left , _priceRect.Bottom , _priceRect.Width);
			}
			// Without a current price nothing in the band is drawn, including its time and the
			// change.
			if(_data.CurrentPrice.IsEmpty) return;

			Rectangle rect = CutMargin(_priceRect);

			if(!_data.CurrentPrice.IsEmpty) {
				// The left half shows the price in the large font; the right half holds the time
				// at its top and the change 15 px lower.
				DrawItem(g , _data.CurrentPrice , new Rectangle(rect.X , rect.Y , rect.Width / 2 , rect.Height) , _settings.priceColor.col , _settings.largeValueFont.F , SplitDir.Left);
			}
			if(!_data.CurrentPriceTime.IsEmpty) {
				DrawItem(g , _data.CurrentPriceTime , new Rectangle(rect.X + rect.Width / 2 , rect.Y , rect.Width / 2 , rect.Height) , _settings.timeColor.col , _settings.valueFont.F , SplitDir.Left);
			}
			//前日比
			if(!_data.LastClose.IsEmpty) {
				// Color follows the current value: at or above the previous close it uses
				// plusColor, below it minusColor.
				bool bPositive = ( _data.CurrentPrice.Value >= _data.LastClose.Value );
				// The change animates with the same move as the price, its old and new strings
				// built from PrevValue and Value; with no previous string the outgoing text is
				// empty.
				DrawItem2(g , _data.CurrentPrice.Move , ( _data.CurrentPrice.PrevString == null ) ? "" : FormatDiff(_data.CurrentPrice.PrevValue , _data.LastClose.Value) , FormatDiff(_data.CurrentPrice.Value , _data.LastClose.Value) , new Rectangle(rect.X + rect.Width / 2 , rect.Y + 15 , rect.Width / 2 , rect.Height - 5) , ( bPositive ) ? _settings.plusColor.col : _settings.minusColor.col , _settings.valueFont.F , SplitDir.Left);
			}
		}

		/// <summary>
		/// Change plus percentage, both signed: value 1050 and lastclose 1000 give "+50 (+5.00%)",
		/// and 980 gives "-20 (-2.00%)" because a negative number prints its own minus.
		/// </summary>
		protected string FormatDiff(int value , int lastclose) {
			string sign = ( value >= lastclose ) ? "+" : "";
			return String.Format("{0}{1} ({2}{3:F2}%)" , sign , value - lastclose , sign , ( value - lastclose ) / (double)lastclose * 100.0);
		}
		private void PaintVolumes(Graphics g) {
			// A bottom line and a right-edge line separate volumes from the bid/ask band below and
			// from the price-history region beside them.
			DrawHDelimiter(g , _volumeRect.Left , _volumeRect.Bottom , _volumeRect.Width);
			DrawVDelimiter(g , _volumeRect.Right , _volumeRect.Top , _volumeRect.Height);

			Brush brLabel = _settings.labelColor.B;
			Color valueColor = _settings.valueColor.col;

			Rectangle rect = CutMargin(_volumeRect);
			rect.Height = _settings.rowPitch.V;
			// Each row draws the label at the left and, when present, the value right-aligned in
			// the same row rect; rect.Y advances one pitch even when the value is empty, so rows
			// keep fixed positions.
			g.DrawString("出来高" , _settings.labelFont.F , brLabel , rect.X , rect.Y);
			if(!_data.Volume.IsEmpty) {
				DrawItemNoAnimation(g , _data.Volume , rect , valueColor , _settings.valueFont.F , SplitDir.Right);
			} rect.Y += _settings.rowPitch.V;

			g.DrawString("VWAP" , _settings.labelFont.F , brLabel , rect.X , rect.Y);
			if(!_data.VWAP.IsEmpty) {
				DrawItemNoAnimation(g , _data.VWAP , rect , valueColor , _settings.valueFont.F , SplitDir.Right);
			} rect.Y += _settings.rowPitch.V;

			g.DrawString("売買代金" , _settings.labelFont.F , brLabel , rect.X , rect.Y);
			if(!_data.TotalAmount.IsEmpty) {
				DrawItemNoAnimation(g , _data.TotalAmount , rect , valueColor , _settings.valueFont.F , SplitDir.Right);
			} rect.Y += _settings.rowPitch.V;
		}

		private void PaintCredits(Graphics g) {
			Brush brLabel = _settings.labelColor.B;
			Color valueColor = _settings.valueColor.col;

			Rectangle rect = CutMargin(_creditRect);
			rect.Height = _settings.rowPitch.V;

			// Stock mode shows two balance rows; Future mode shows a single row read from
			// CreditLongVolume.
			if(_mode == ModeT.Stock) {
				g.DrawString("信用買残" , _settings.labelFont.F , brLabel , rect.X , rect.Y);
				if(!_data.CreditLongVolume.IsEmpty) {
					DrawItemNoAnimation(g , _data.CreditLongVolume , rect , valueColor , _settings.valueFont.F , SplitDir.Right);
				} rect.Y += _settings.rowPitch.V;

				g.DrawString("信用売残" , _settings.labelFont.F , brLabel , rect.X , rect.Y);
				if(!_data.CreditShortVolume.IsEmpty) {
					DrawItemNoAnimation(g , _data.CreditShortVolume , rect , valueColor , _settings.valueFont.F , SplitDir.Right);
				} rect.Y += _settings.rowPitch.V;

			} else {
				g.DrawString("建玉残高" , _settings.labelFont.F , brLabel , rect.X , rect.Y);
				//同じ情報が_data.CreditLongVolumeに入る
				if(!_data.CreditLongVolume.IsEmpty) {
					DrawItemNoAnimation(g , _data.CreditLongVolume , rect , valueColor , _settings.valueFont.F , SplitDir.Right);
				} rect.Y += _settings.rowPitch.V;

			}
		}

		private void PaintPrevCloseAndOHL(Graphics g) {
			// The line under this region separates it from the credit region below.
			DrawHDelimiter(g , _ohlRect.Left , _ohlRect.Bottom , _ohlRect.Width);

			Brush brLabel = _settings.labelColor.B;
			Color valueColor = _settings.valueColor.col;
			Color timeColor = _settings.timeColor.col;

			Rectangle rect = CutMargin(_ohlRect);
			rect.Height = _settings.rowPitch.V;

			// The previous close row has no time column, so rect2 is carved out only from the
			// second row onward and this value uses the full width.
			g.DrawString("前日終値" , _settings.labelFont.F , brLabel , rect.X , rect.Y);
			if(!_data.LastClose.IsEmpty) {
				DrawItem(g , _data.LastClose , rect , valueColor , _settings.valueFont.F , SplitDir.Right);
			}
			rect.Y += _settings.rowPitch.V;

			//時刻を表示する領域を確保するためにRectangle2つを用意
			Rectangle rect2 = new Rectangle(rect.Right - _settings.timeAreaWidth.V , rect.Y , _settings.timeAreaWidth.V , rect.Height);
			// Open, high and low draw their times in rect2, the rightmost timeAreaWidth of the
			// row, while the narrowed rect keeps right-aligned prices left of it; both move down
			// one pitch per row.
			rect.Width -= _settings.timeAreaWidth.V;

			g.DrawString("始値" , _settings.labelFont.F , brLabel , rect.X , rect.Y);
			if(!_data.OpenPrice.IsEmpty) {
				DrawItem(g , _data.OpenPrice , rect , valueColor , _settings.valueFont.F , SplitDir.Right);
			}
			if(!_data.OpenTime.IsEmpty) {
				DrawItemNoAnimation(g , _data.OpenTime , rect2 , timeColor , _settings.valueFont.F , SplitDir.Right);
			}
			rect.Y += _settings.rowPitch.V;
			rect2.Y += _settings.rowPitch.V;
			g.DrawString("高値" , _settings.labelFont.F , brLabel , rect.X , rect.Y);
			if(!_data.HighPrice.IsEmpty) {
				DrawItem(g , _data.HighPrice , rect , valueColor , _settings.valueFont.F , SplitDir.Right);
			}
			if(!_data.HighTime.IsEmpty) {
				DrawItemNoAnimation(g , _data.HighTime , rect2 , timeColor , _settings.valueFont.F , SplitDir.Right);
			}
			rect.Y += _settings.rowPitch.V;
			rect2.Y += _settings.rowPitch.V;
			g.DrawString("安値" , _settings.labelFont.F , brLabel , rect.X , rect.Y);
			if(!_data.LowPrice.IsEmpty) {
				DrawItem(g , _data.LowPrice , rect , valueColor , _settings.valueFont.F , SplitDir.Right);
			}
			if(!_data.LowTime.IsEmpty) {
				DrawItemNoAnimation(g , _data.LowTime , rect2 , timeColor , _settings.valueFont.F , SplitDir.Right);
			}
			rect.Y += _settings.rowPitch.V;
			rect2.Y += _settings.rowPitch.V;

		}

		private void PaintBestBidAsk(Graphics g) {
			// The vertical line on the right edge separates bid/ask from the credit region beside
			// it.
			DrawVDelimiter(g, _bidAskRect.Right , _bidAskRect.Top , _bidAskRect.Height);

			Brush brLabel = _settings.labelColor.B;
			Color valueColor = _settings.valueColor.col;
			Color priceColor = _settings.priceColor.col;

			Rectangle rect = CutMargin(_bidAskRect);
			rect.Height = _settings.rowPitch.V;

			//株価／株数を別々に描画するため2つのRectangleを用意
			Rectangle rect2 = new Rectangle(rect.Right - _settings.bestBidAskVolumeAreaWidth.V , rect.Y , _settings.bestBidAskVolumeAreaWidth.V , rect.Height);
			// rect2 holds the volume at the row's right edge across bestBidAskVolumeAreaWidth, and
			// rect shrinks so the right-aligned price ends where the volume area starts.
			rect.Width -= _settings.bestBidAskVolumeAreaWidth.V;

			// Ask is on the first row and bid on the second; prices animate through DrawItem,
			// volumes are drawn directly.
			g.DrawString("売" , _settings.labelFont.F , brLabel , rect.X , rect.Y);
			if(!_data.AskPrice.IsEmpty) {
				DrawItem(g , _data.AskPrice , rect , priceColor , _settings.valueFont.F , SplitDir.Right);
			}
			if(!_data.AskVolume.IsEmpty) {
				DrawItemNoAnimation(g , _data.AskVolume , rect2 , valueColor , _settings.valueFont.F , SplitDir.Right);
			}
			rect.Y += _settings.rowPitch.V;
			rect2.Y += _settings.rowPitch.V;

			g.DrawString("買" , _settings.labelFont.F , brLabel , rect.X , rect.Y);
			if(!_data.BidPrice.IsEmpty) {
				DrawItem(g , _data.BidPrice , rect , priceColor , _settings.valueFont.F , SplitDir.Right);
			}
			if(!_data.BidVolume.IsEmpty) {
				DrawItemNoAnimation(g , _data.BidVolume , rect2 , valueColor , _settings.valueFont.F , SplitDir.Right);
			}

		}

	}


}
