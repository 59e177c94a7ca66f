// Stand-in for the Poderosa platform: UI parts (Poderosa.UI).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Poderosa.UI {
    // a button showing a colour; a click opens the colour dialog and ColorChanged reports a new choice
    public class ColorButton : Button {
        public delegate void NewColorEventHandler(object sender, Color newColor);
        public event NewColorEventHandler ColorChanged;
        private Color _color = Color.Empty;

        public ColorButton() {
            Size = new Size(80, 22);
        }

        public Color SelectedColor {
            get { return _color; }
            set {
                _color = value;
                Invalidate();
            }
        }

        protected override void OnClick(EventArgs e) {
            base.OnClick(e);
            using (ColorDialog d = new ColorDialog()) {
                d.FullOpen = true;
                if (!_color.IsEmpty)
                    d.Color = _color;
                if (d.ShowDialog(FindForm()) == DialogResult.OK && d.Color.ToArgb() != _color.ToArgb()) {
                    SelectedColor = d.Color;
                    if (ColorChanged != null)
                        ColorChanged(this, d.Color);
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            Rectangle r = new Rectangle(5, 5, Width - 11, Height - 11);
            if (_color.IsEmpty)
                e.Graphics.DrawLine(SystemPens.ControlDark, r.Left, r.Bottom, r.Right, r.Top);
            else {
                using (SolidBrush b = new SolidBrush(_color))
                    e.Graphics.FillRectangle(b, r);
            }
            e.Graphics.DrawRectangle(Enabled ? SystemPens.ControlText : SystemPens.GrayText, r);
        }
    }
}
