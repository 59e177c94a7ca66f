/*
 * Base class for the current-price panels, drawing realtime values with an animated transition
 * when they change. StartMotion stores the CurrentPriceInfo, updates directly and starts the
 * animation timer. DrawItem2 takes its weight from the timer and picks fade, slide or wipe
 * drawing. Each timer tick invalidates only _bound. Subclasses lay out _bound and their own
 * regions through a rectangle operator, then draw fields with DrawItem, DrawItemNoAnimation or
 * DrawClippedString, plus delimiters and CutMargin insets from the shared settings.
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
using Velnonex.Drawing;

namespace Velnonex.Chart {
	/// <summary>
	/// 現在値情報の描画クラスの基底クラス
	/// </summary>
	public abstract class CurrentPriceInfoGraphicsBase : ViewContentGraphics {
		protected CurrentPriceInfoGraphicsSettings _settings;
		protected CurrentPriceInfo _data;

		/// <summary>
		/// Outer area of the panel; subclasses probe it in their layout builder, and animation
		/// ticks repaint only this rectangle.
		/// </summary>
		protected BRect _bound;
		//--常に表示するもの
		/// <summary>
		/// 前日比を表すRealtimeInfoString
		/// </summary>
		protected RealtimeInfoString<int> _lastCloseDiff;

		public CurrentPriceInfoGraphicsBase(Control control , IPlatformBridge platform , CurrentPriceInfoGraphicsSettings settings) : base(platform , control) {
			_settings = settings;
			_bound = new BRect();
			_lastCloseDiff = new RealtimeInfoString<int>();
		}
		#region オーバーライドメソッド
		protected override void BuildScaleInfo() { }
		protected override void OnEndAnimation() {
			base.OnEndAnimation ();
		}
		protected override void InvalidateForDataAnimationTick() {
			InvalidateRect(_bound);
		}
		#endregion
		
		#region パブリックメソッド
		/// <summary>
		/// The timer is initialized only when it is not already active, so an update during a
		/// running animation does not restart it; with animation disabled DrawItem2 uses a weight
		/// of 1.0 and shows the final state at once.
		/// </summary>
		public void StartMotion(CurrentPriceInfo data) {
			_data = data;
			DataUpdateDirect();
			if(VelnonexRoot.FixedPreferences.Chart.EnablePriceInfoAnimation) {
				if(!_dataAnimationTimer.IsActive()) {
					_dataAnimationTimer.Initialize();
				}
			}
		}
		public override void Dispose() {}
		public BRect Bound {
			get {
				return _bound;
			}
		}

		#endregion

		#region 各テキストの描画メソッド
		/// <summary>
		/// 指定したRealtimeInfoStringを指定した矩形の右上に描画する
		/// </summary>
		protected void DrawItem(Graphics g , RealtimeInfoStringBase item , Rectangle rect , Color col , Font font , SplitDir align) {
			DrawItem2(g , item.Move , item.PrevString , item.CurrentString , rect , col , font , align);
		}
		/// <summary>
		/// 指定した情報を指定した矩形の右上に描画する
		/// </summary>
		protected void DrawItem2(Graphics g , RealtimeInfoStringBase.MoveT move , string prev , string current , Rectangle rect , Color col , Font font , SplitDir align) {
			//動きに応じて処理分岐
			double weight = VelnonexRoot.FixedPreferences.Chart.EnablePriceInfoAnimation ? _dataAnimationTimer.value() : 1.0;
			// The weight above is the animation's progress, with 1.0 as the finished state; the
			// background color is what fades blend from and to.
			Color back = VelnonexRoot.FixedPreferences.Chart.DefaultBackColor;
			Brush br = null;
			// Stable draws the current string at full color; FadeIn blends the current string from
			// background toward col by weight, FadeOut blends the previous string away with 1 -
			// weight.
			if(move==RealtimeInfoStringBase.MoveT.Stable) {
				br = new SolidBrush(col);
				DrawClippedString(g , current , font , br , rect , rect.Y , align);
			}else if(move==RealtimeInfoStringBase.MoveT.FadeIn) {
				br = new SolidBrush(DrawingUtil.ProportionalColor(back , col , weight));
				DrawClippedString(g , current , font , br , rect , rect.Y , align);
			}else if(move==RealtimeInfoStringBase.MoveT.FadeOut) {
				br = new SolidBrush(DrawingUtil.ProportionalColor(back , col , 1 - weight));
				DrawClippedString(g , prev , font , br , rect , rect.Y , align);
			}else{
				// Up and Down moves use the configured style; height is the distance travelled so
				// far, so a 20 px row at weight 0.25 gives 5.
				int height = (int)(rect.Height * weight);
				int dir = (move==RealtimeInfoStringBase.MoveT.Up) ? -1 : 1;

				switch(_settings.priceAnimationStyle) {
					// Slide, traced for Up (dir -1) with height 5 in a 20 px row: the old string
					// is drawn 5 px lower while fading out and the new one at rect.Y - 15 while
					// fading in; at weight 1.0 only the new string is drawn, at rect.Y.
					case CurrentPriceInfoGraphicsSettings.PriceAnimationStyle.Slide: {
						if(weight < 1.0) {
							br = new SolidBrush(DrawingUtil.ProportionalColor(back , col , 1 - weight));
							DrawClippedString(g , prev , font , br , rect , rect.Y - dir * height , align);
						}
						if(weight > 0.0) {
							// Frees the brush from the old-string pass before br is reused, so the
							// dispose after the switch releases only the last brush.
							if(br != null) br.Dispose();
							br = new SolidBrush(DrawingUtil.ProportionalColor(back , col , weight));
							DrawClippedString(g , current , font , br , rect , rect.Y + dir * (rect.Height - height) , align);
						}
						break;
					}
					case CurrentPriceInfoGraphicsSettings.PriceAnimationStyle.Wipe: {
						// Wipe: until weight reaches 1.0 the row is filled with col and the text
						// drawn in the background color; at 1.0 the fill is background and the
						// text col.
						Brush remaining = new SolidBrush(col);
						Brush filled = new SolidBrush(back);
						g.FillRectangle(( weight < 1.0 ) ? remaining : filled , rect);
						DrawClippedString(g , current , font , ( weight < 1.0 ) ? filled : remaining , rect , rect.Y , align);
						remaining.Dispose();
						filled.Dispose();
						break;
					}
				}
			}
			if(br != null) br.Dispose();
		}

		/// <summary>
		/// リアルタイム更新アニメーションを加えずに情報を描画します。弊害が発生する場合にのみ使用してください<br></br>
		/// 描画位置の計算に用いる矩形の右上に描画する
		/// </summary>
		protected void DrawItemNoAnimation(Graphics g , RealtimeInfoStringBase item , Rectangle rect , Color col , Font font , SplitDir align) {
			Brush br = new SolidBrush(col);
			DrawClippedString(g , item.CurrentString , font , br , rect , rect.Y , align);
			br.Dispose();
		}
		/// <summary>
		/// Rectに合わせてクリップしながら文字列を描画します
		/// </summary>
		protected void DrawClippedString(Graphics g , string text , Font font , Brush br , Rectangle clip , int y , SplitDir align) {
			if(align == SplitDir.Left) {
				DrawStringUtil.Clipped(g , text , font , br , clip , clip.X , y);
			}else{
				// Right alignment starts the text its measured width left of the right edge:
				// clip.Right 200 and a width of 48.6 give x = 152.
				SizeF size = g.MeasureString(text , font);
				DrawStringUtil.Clipped(g , text , font , br , clip , clip.Right - (int)size.Width , y);
			}
		}
		#endregion

		#region デリミタの描画
		/// <summary>
		/// 水平デリミタを描画する
		/// </summary>
		protected void DrawHDelimiter(Graphics g , int x , int y , int width) {
			Pen p = _settings.delimiterPen.P;
			// The line is inset 4 px at each end.
			g.DrawLine(p , x + 4 , y , x + width - 4 , y);
		}
		/// <summary>
		/// 垂直デリミタを描画する
		/// </summary>
		protected void DrawVDelimiter(Graphics g , int x , int y , int height) {
			Pen p = _settings.delimiterPen.P;
			g.DrawLine(p , x , y + 4 , x , y + height - 4);
		}
		#endregion デリミタの描画

		/// <summary>
		/// Insets a region by the margin on every side: margin 2 turns (10,10,100,40) into
		/// (12,12,96,36).
		/// </summary>
		protected Rectangle CutMargin(BRect rect) {
			int margin = _settings.margin.V;
			return new Rectangle(rect.Left + margin , rect.Top + margin , rect.Width - (margin * 2) , rect.Height - (margin * 2));
		}
	}
}
