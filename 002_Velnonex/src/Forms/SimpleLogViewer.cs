/*
 * Builds a fixed-size, centred, non-resizable dialog that shows lines of log text in a read-only
 * multiline text box, with an OK button centred along the bottom.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Velnonex.Forms {
	//cslint: no-unused-variables
	public class SimpleLogViewer : Form {

		private TextBox _textBox;
		private Button _okButton;

		public SimpleLogViewer() {
			_textBox = new TextBox();
			_textBox.ReadOnly = true;
			_textBox.Multiline = true;

			_okButton = FormUtil.CreateOKButton();
			
			this.StartPosition = FormStartPosition.CenterScreen;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.ShowInTaskbar = false;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			
			this.Size = new Size(400, 300);

			// The OK button is centred horizontally and sits 8 pixels above the client bottom. The
			// text box fills the area above it and leaves an 8-pixel gap.
			_okButton.Location = new Point((this.ClientSize.Width - _okButton.Width) / 2, this.ClientSize.Height - 8 - _okButton.Height);
			_textBox.Location = new Point(0, 0);
			_textBox.Size = new Size(this.ClientSize.Width, _okButton.Top - 8);

			this.Controls.Add(_okButton);
			this.Controls.Add(_textBox);
		}
		public void SetMultiLineText(string[] text) {
			_textBox.Lines = text;
		}
	}
}
