/*
 * Wraps a WinForms ToolTip in owner-draw mode so that long text wraps at a set width rather than
 * running off in one wide line. Show stores the font and the text. The Popup handler then measures
 * that text with the stored font, wrapped at MaximumWidth, and uses the result as the tip's size.
 * The Draw handler paints the text into a rectangle of that same measured size. Show must be
 * called with a font before the tip pops up, because both handlers read the stored font.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Velnonex.Forms {
	//cslint: no-unused-variables
	public class LongTextToolTip {

		private ToolTip _toolTip;
		private Font _font;
		private int _maximumWidth;
		/// <summary>
		/// Set in OnPopUp and read again in OnDraw, so the text is drawn into exactly the size the
		/// popup was given.
		/// </summary>
		private SizeF _textAreaSize;

		public LongTextToolTip() {
			_toolTip = new ToolTip();

			_toolTip.OwnerDraw = true;
			_toolTip.Popup += new PopupEventHandler(OnPopUp);
			_toolTip.Draw += new DrawToolTipEventHandler(OnDraw);
			// Default wrap width in pixels. A longer text grows taller, not wider.
			_maximumWidth = 300;
		}

		public void Dispose() {
			_toolTip.Dispose();
		}


		public int MaximumWidth {
			get {
				return _maximumWidth;
			}
			set {
				_maximumWidth = value;
			}
		}

		public string Text {
			get {
				return _toolTip.ToolTipTitle;
			}
			set {
				_toolTip.ToolTipTitle = value;
			}
		}

		public bool Active {
			get {
				return _toolTip.Active;
			}
		}

		public void Hide(IWin32Window window) {
			_toolTip.Hide(window);
		}
		public void Show(string text, Font font, Control container, int x, int y) {
			_font = font;
			_toolTip.ToolTipTitle = text;
			_toolTip.Show(text, container, x, y);
		}

		private void OnPopUp(object sender, PopupEventArgs args) {
			Graphics g = Graphics.FromHwnd(IntPtr.Zero);
			// The width argument makes MeasureString wrap, so the returned Width is at most
			// _maximumWidth and Height covers every wrapped line.
			_textAreaSize = g.MeasureString(_toolTip.ToolTipTitle, _font, _maximumWidth, StringFormat.GenericDefault);
			// Casting to int truncates the fractional part of each dimension.
			args.ToolTipSize = new Size((int)_textAreaSize.Width, (int)_textAreaSize.Height);
			g.Dispose();

		}

		private void OnDraw(object sender, DrawToolTipEventArgs args) {
			args.DrawBackground();
			args.DrawBorder();
			args.Graphics.DrawString(_toolTip.ToolTipTitle, _font, SystemBrushes.MenuText, new RectangleF(PointF.Empty, _textAreaSize));
		}

	}

}
