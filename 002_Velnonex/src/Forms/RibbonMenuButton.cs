using System.Drawing;
using System.Windows.Forms;

namespace Velnonex.Forms {
  /// <summary>
  /// Flat toggle button painted in ribbon colours: ColorBase at rest (only when ShowBase is Yes),
  /// ColorOn under the mouse, ColorPress while pressed, ColorChecked / ColorCheckedOn when
  /// checked. Checked is set by the owner; clicking does not toggle it.
  /// </summary>
  public class RibbonMenuButton : Button {
    public enum showbase {
      Yes,
      No
    }

    private bool _checked;
    private bool _mouseOn;
    private bool _pressed;
    private showbase _showBase = showbase.Yes;

    public Color ColorBase = SystemColors.Control;
    public Color ColorOn = SystemColors.ControlLight;
    public Color ColorPress = SystemColors.ControlDark;
    public Color ColorChecked = SystemColors.ControlLight;
    public Color ColorCheckedOn = SystemColors.ControlLight;

    public RibbonMenuButton() {
      SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
      FlatStyle = FlatStyle.Flat;
    }

    public bool Checked {
      get { return _checked; }
      set { _checked = value; Invalidate(); }
    }
    public showbase ShowBase {
      get { return _showBase; }
      set { _showBase = value; Invalidate(); }
    }

    protected override void OnMouseEnter(System.EventArgs e) {
      _mouseOn = true;
      Invalidate();
      base.OnMouseEnter(e);
    }
    protected override void OnMouseLeave(System.EventArgs e) {
      _mouseOn = false;
      _pressed = false;
      Invalidate();
      base.OnMouseLeave(e);
    }
    protected override void OnMouseDown(MouseEventArgs e) {
      _pressed = true;
      Invalidate();
      base.OnMouseDown(e);
    }
    protected override void OnMouseUp(MouseEventArgs e) {
      _pressed = false;
      Invalidate();
      base.OnMouseUp(e);
    }

    protected override void OnPaint(PaintEventArgs e) {
      Graphics g = e.Graphics;
      Color back = Parent != null ? Parent.BackColor : BackColor;
      if (_pressed) back = ColorPress;
      else if (_checked) back = _mouseOn ? ColorCheckedOn : ColorChecked;
      else if (_mouseOn) back = ColorOn;
      else if (_showBase == showbase.Yes) back = ColorBase;
      Rectangle r = ClientRectangle;
      using (SolidBrush br = new SolidBrush(back))
        g.FillRectangle(br, r);
      using (Pen p = new Pen(ControlPaint.Dark(back)))
        g.DrawRectangle(p, r.X, r.Y, r.Width - 1, r.Height - 1);

      if (Image != null)
        g.DrawImage(Image, r.X + (r.Width - Image.Width) / 2, r.Y + 3, Image.Width, Image.Height);
      TextFormatFlags flags = TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis;
      switch (TextAlign) {
        case ContentAlignment.BottomCenter: flags |= TextFormatFlags.Bottom | TextFormatFlags.HorizontalCenter; break;
        case ContentAlignment.MiddleLeft: flags |= TextFormatFlags.VerticalCenter | TextFormatFlags.Left; break;
        default: flags |= TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter; break;
      }
      r.Inflate(-3, -2);
      TextRenderer.DrawText(g, Text, Font, r, Enabled ? ForeColor : SystemColors.GrayText, flags);
    }
  }
}
