/*
 * Shows a small topmost modeless alert with one OK button; a SmallAlertDrawing paints the alert
 * body onto a black panel. The constructor lays out the form, gives the body rectangle to the
 * drawing and starts a 100 ms timer. Each tick advances _step and invalidates the panel. The paint
 * handler turns _step into an animation frame and stops the timer once the last frame has passed.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Poderosa.Guides;
using Velnonex.Resources;
using Velnonex.Environment;
using Velnonex.Forms;

namespace Velnonex.Alert {
	public class SmallAlertDialog : VelnonexDefaultForm {
		private SmallAlertDrawing _drawing;
		private Rectangle _bodyRect;

		private int _step; //一時的な情報なのでメンバ変数として持つ
		private Timer _timer;
		private VelnonexDefaultPanel _mainPanel;

		/// <summary>
		/// Shared by all dialogs. Each new dialog moves down (count % 5) * 8 pixels, so five alerts
		/// in a row land at 0, 8, 16, 24 and 32 pixels, and the sixth goes back to 0.
		/// </summary>
		static private int _instanceCount;

		public SmallAlertDialog(string title, SmallAlertDrawing content) {

			Text = title;

			TopMost = true;

			Button closebutton = FormUtil.CreateOKButton();
			closebutton.Text = "OK";

			closebutton.Click +=  (sender, args) => this.Close();
					
			// The same button handles both Enter and Esc, so either key closes the dialog.
			AcceptButton = closebutton;
			CancelButton = closebutton;

			FormUtil.AdjustStyleForModelessFixedDialog(this, VelnonexPlugin.Instance.MainWindow);

			_drawing = content;

			_mainPanel = new VelnonexDefaultPanel();

			_mainPanel.BackColor  = Color.Black;
			_mainPanel.Paint += new PaintEventHandler(OnPaintContent);

			_mainPanel.Size = new Size(300, 112);
			_mainPanel.Location = new Point(0, 0);

            ClientSize = new Size(_mainPanel.Width, _mainPanel.Height + 32);
			closebutton.Location = new Point((ClientSize.Width - closebutton.Width) / 2, ClientSize.Height - closebutton.Height - 4);

			this.Controls.Add(closebutton);
			this.Controls.Add(_mainPanel);
			
			FormUtil.AdjustFormLocationToCenter(this, VelnonexPlugin.Instance.MainWindow.RestoreBounds);
			this.Top += (_instanceCount++ %  5) * 8;

			_bodyRect = new Rectangle(8, 8, this.ClientSize.Width - 16, closebutton.Top - 16);
			// SetContent must already have been called on content, because SetBound builds the
			// layout from the settings that call loads.
			_drawing.SetBound(_bodyRect);

			// Starting at -5 holds frame 0 for about half a second before the animation moves.
			_step = -5;
			_timer = new Timer();
			_timer.Interval = 100;

			_timer.Tick += (sender, args) => { _step++;  _mainPanel.Invalidate(); };
			_timer.Start();
		}

		protected override void Dispose( bool disposing ) {
			base.Dispose(disposing);
			if (disposing) {
				_timer.Dispose();
			}
		}

		private void OnPaintContent(object sender, PaintEventArgs e) {
			// Clamps the step to a valid frame: _step -3 draws frame 0, 7 draws frame 7, and 12 or
			// more draws frame 11.
			int dispStep = _step < 0 ? 0 : _step >= SmallAlertDrawing.MaxAnimationStep ? SmallAlertDrawing.MaxAnimationStep - 1 : _step;

			_drawing.Draw(e.Graphics, dispStep);

			if (_step >= SmallAlertDrawing.MaxAnimationStep) {
				_timer.Stop();
			}

			base.OnPaint(e);
		}
	}
}
