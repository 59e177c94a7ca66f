using System;
using System.Drawing;

namespace Velnonex.Chart {
	/// <summary>
	/// ローソク足と棒グラフを描く。ペンとブラシはResetまで使い回す。
	/// 陽線は背景色で中抜き、陰線は前景色で塗りつぶす。yは画面座標(上が小さい)。
	/// </summary>
	public class CandleDrawing : IDisposable {
		private Pen _forePen, _spreadPen;
		private Brush _foreBrush, _backBrush;
		private int _width;

		public CandleDrawing() : this(Color.White, Color.Black, Color.White, 5) {
		}
		public CandleDrawing(Color fore, Color back, Color spread, int width) {
			Reset(fore, back, spread, width);
		}

		public void Reset(Color fore, Color back, Color spread, int width) {
			Dispose();
			_forePen = new Pen(fore);
			_spreadPen = new Pen(spread.IsEmpty? fore : spread);
			_foreBrush = new SolidBrush(fore);
			_backBrush = new SolidBrush(back);
			_width = Math.Max(1, width);
		}

		public void Dispose() {
			if (_forePen!=null) {
				_forePen.Dispose();
				_spreadPen.Dispose();
				_foreBrush.Dispose();
				_backBrush.Dispose();
				_forePen = null;
			}
		}

		//top,bottomは実体の上端と下端、high,lowはひげの先
		public void DrawYosen(Graphics g, int x, int top, int bottom, int high, int low) {
			DrawHige(g, x, top, bottom, high, low);
			Rectangle r = BodyRect(x, top, bottom);
			g.FillRectangle(_backBrush, r);
			g.DrawRectangle(_forePen, r);
		}
		public void DrawInsen(Graphics g, int x, int top, int bottom, int high, int low) {
			DrawHige(g, x, top, bottom, high, low);
			Rectangle r = BodyRect(x, top, bottom);
			r.Width++;
			r.Height++;
			g.FillRectangle(_foreBrush, r);
		}
		public void DrawCross(Graphics g, int x, int open, int close, int high, int low) {
			g.DrawLine(_forePen, x, high, x, low);
			g.DrawLine(_forePen, x - _width/2, open, x + _width/2, open);
		}
		public void DrawYosenPrinter(Graphics g, int x, int top, int bottom, int high, int low) {
			DrawYosen(g, x, top, bottom, high, low);
		}
		public void DrawInsenPrinter(Graphics g, int x, int top, int bottom, int high, int low) {
			DrawInsen(g, x, top, bottom, high, low);
		}
		public void DrawCrossPrinter(Graphics g, int x, int open, int close, int high, int low) {
			DrawCross(g, x, open, close, high, low);
		}

		//バーチャート: 高値から安値の縦線と、右に終値
		public void DrawBarChart(Graphics g, int x, int close, int high, int low) {
			g.DrawLine(_forePen, x, high, x, low);
			g.DrawLine(_forePen, x, close, x + _width/2, close);
		}

		//出来高などの棒: yからybottomまで
		public void DrawUpBar(Graphics g, int x, int y, int ybottom) {
			g.FillRectangle(_foreBrush, x - _width/2, Math.Min(y, ybottom), _width, Math.Abs(ybottom - y) + 1);
		}
		public void DrawUpBarPrinter(Graphics g, int x, int y, int ybottom) {
			DrawUpBar(g, x, y, ybottom);
		}

		//スプレッド分のひげ
		public void DrawAdditionalHige(Graphics g, int x, int y1, int y2) {
			g.DrawLine(_spreadPen, x, y1, x, y2);
		}

		private void DrawHige(Graphics g, int x, int top, int bottom, int high, int low) {
			if (high<top)
				g.DrawLine(_forePen, x, high, x, top);
			if (low>bottom)
				g.DrawLine(_forePen, x, bottom, x, low);
		}
		private Rectangle BodyRect(int x, int top, int bottom) {
			return new Rectangle(x - _width/2, Math.Min(top, bottom), _width - 1, Math.Max(1, Math.Abs(bottom - top)));
		}
	}
}
