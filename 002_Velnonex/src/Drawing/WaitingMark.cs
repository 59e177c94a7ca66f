/*
 * Draws a busy indicator of evenly spaced dots on a circle. Each dot's color comes from a progress
 * counter shifted by the dot's index, so a brightening wave runs around the ring.
 */
using System;
using System.Drawing;

namespace Velnonex.Drawing {
	public class WaitingMark {
		private int _radius;
		private int _markRadius;
		private int _markCount;

		private int _flatPeriod;
		private int _progressPeriod;

		private Color _flatColor;
		private Color _topColor;

		public WaitingMark() {
			_radius = 10;
			_markRadius = 3;
			_markCount = 8;

			_flatPeriod = 10;
			_progressPeriod = 15;

			_flatColor = Color.Gray;
			_topColor = Color.White;
		}

		public int Radius {
			get { return _radius; }
			set { _radius = value; }
		}
		public int MarkRadius {
			get { return _markRadius; }
			set { _markRadius = value; }
		}
		//progress must be between from 0 to FlatPeriod+ProgressPeriod - 1
		public int FlatPeriod {
			get { return _flatPeriod; }
			set { _flatPeriod = value; }
		}
		public int ProgressPeriod {
			get { return _progressPeriod; }
			set { _progressPeriod = value; }
		}

		public Color FlatColor {
			get { return _flatColor; }
			set { _flatColor = value; }
		}
		public Color TopColor {
			get { return _topColor; }
			set { _topColor = value; }
		}

		public void Draw(Graphics g, Point pt, int progress) {
			Draw(g, pt.X, pt.Y, progress);
		}
		public void Draw(Graphics g, int x, int y, int progress) {
			float diam = 2f * _markRadius;
			for (int i = 0; i < _markCount; i++) {
				// Each dot's phase is offset by i times the cycle divided by the dot count, using
				// integer division. With the defaults (cycle 25, 8 dots) and progress 0, dot 3
				// gets disp 9 and stays flat gray, while dot 5 gets 15, a third of the way from
				// the flat color to the top color.
				int disp = (progress + i * (_flatPeriod + _progressPeriod) / _markCount) % (_flatPeriod + _progressPeriod);
				Color c = disp <= _flatPeriod ? _flatColor : DrawingUtil.ProportionalColor(_flatColor, _topColor, (double)(disp - _flatPeriod) / _progressPeriod);
				double rad = 2 * Math.PI * i / _markCount;
				using (Brush b = new SolidBrush(c)) {
					// Subtracting _markRadius turns the dot's center into the top-left corner that
					// FillEllipse expects.
					g.FillEllipse(b, (float)(x + Math.Cos(rad) * _radius - _markRadius), (float)(y + Math.Sin(rad) * _radius - _markRadius), diam, diam);
				}
			}
		}
	}
}
