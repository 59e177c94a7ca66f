using System;
using System.Drawing;
using System.Windows.Forms;

namespace Velnonex.Forms {
  /// <summary>
  /// A warning with a check box (e.g. "show this message again"); the caller reads
  /// CheckBoxChecked after the dialog closes.
  /// </summary>
  public class WarningWithDisableOption : VelnonexDefaultForm {
    private CheckBox _checkBox;
    private Label _messageLabel;

    public WarningWithDisableOption(string title, string message, string checkText, MessageBoxButtons buttons) {
      Text = title;
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterParent;
      MaximizeBox = MinimizeBox = ShowInTaskbar = false;
      ClientSize = new Size(400, 10);

      Label icon = new Label();
      icon.Image = SystemIcons.Warning.ToBitmap();
      icon.Bounds = new Rectangle(12, 12, 36, 36);
      Label label = _messageLabel = new Label();
      label.Text = message;
      label.MaximumSize = new Size(330, 0);
      label.AutoSize = true;
      label.Location = new Point(58, 16);
      Controls.Add(icon);
      Controls.Add(label);
      int y = Math.Max(56, 16 + label.PreferredHeight + 12);

      _checkBox = new CheckBox();
      _checkBox.Text = checkText;
      _checkBox.AutoSize = true;
      _checkBox.Location = new Point(58, y);
      Controls.Add(_checkBox);
      y += 32;

      int x = ClientSize.Width - 12;
      if (buttons == MessageBoxButtons.OKCancel)
        CancelButton = AddButton("キャンセル", DialogResult.Cancel, ref x, y);
      AcceptButton = AddButton("OK", DialogResult.OK, ref x, y);
      ClientSize = new Size(ClientSize.Width, y + 36);
    }

    private Button AddButton(string text, DialogResult result, ref int right, int y) {
      Button b = new Button();
      b.Text = text;
      b.DialogResult = result;
      b.Bounds = new Rectangle(right - 80, y, 80, 24);
      right -= 88;
      Controls.Add(b);
      return b;
    }

    /// <summary>
    /// Makes the message area taller by height, moving the check box and the buttons down.
    /// </summary>
    public void AddMessageLabelHeight(int height) {
      foreach (Control c in Controls) {
        if (c.Top > _messageLabel.Top)
          c.Top += height;
      }
      ClientSize = new Size(ClientSize.Width, ClientSize.Height + height);
    }

    public bool CheckBoxChecked {
      get { return _checkBox.Checked; }
      set { _checkBox.Checked = value; }
    }
  }
}
