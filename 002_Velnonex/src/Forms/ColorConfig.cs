using System.Drawing;
using System.Windows.Forms;
using Velnonex.Drawing;

namespace Velnonex.Forms {
  /// <summary>
  /// Option panel rows: a label and an editor placed at (x, y) in the group box; the constructor
  /// moves y past the row.
  /// </summary>
  public abstract class ConfigRow {
    public const int RowHeight = 24;

    protected ConfigRow(GroupBox parent, string label, int x, ref int y, Control editor) {
      Label l = new Label();
      l.Text = label;
      l.Bounds = new Rectangle(x, y + 4, 116, 18);
      editor.Location = new Point(x + 120, y);
      parent.Controls.Add(l);
      parent.Controls.Add(editor);
      y += RowHeight;
    }
  }

  public class ColorConfig : ConfigRow {
    private Poderosa.UI.ColorButton _button;

    public ColorConfig(GroupBox parent, string label, int x, ref int y) : this(parent, label, x, ref y, new Poderosa.UI.ColorButton()) {
    }
    private ColorConfig(GroupBox parent, string label, int x, ref int y, Poderosa.UI.ColorButton b) : base(parent, label, x, ref y, b) {
      _button = b;
    }
    public Color SelectedColor {
      get { return _button.SelectedColor; }
      set { _button.SelectedColor = value; }
    }
  }

  /// <summary>
  /// A button showing the font; a click opens the font dialog.
  /// </summary>
  public class FontConfig : ConfigRow {
    private Button _button;
    private SmartFont _font;

    public FontConfig(GroupBox parent, string label, int x, ref int y) : this(parent, label, x, ref y, new Button()) {
    }
    private FontConfig(GroupBox parent, string label, int x, ref int y, Button b) : base(parent, label, x, ref y, b) {
      _button = b;
      _button.Size = new Size(160, 23);
      _button.Click += delegate {
        using (FontDialog d = new FontDialog()) {
          d.Font = _font.F;
          if (d.ShowDialog(_button.FindForm()) == DialogResult.OK) {
            _font.Set(d.Font.Name, d.Font.Size, d.Font.Style & (FontStyle.Bold | FontStyle.Italic));
            _button.Text = _font.name + " " + _font.size;
          }
        }
      };
    }
    public void SetFont(DSFont f) {
      SetFont(f.SmartFont);
    }
    public void SetFont(SmartFont f) {
      _font.Set(f);
      _button.Text = _font.name + " " + _font.size;
    }
    public SmartFont Value {
      get { return _font; }
    }
  }

  /// <summary>
  /// A colour button and a solid/dotted choice; the width stays as it was given.
  /// </summary>
  public class PenConfig : ConfigRow {
    private Poderosa.UI.ColorButton _button;
    private ComboBox _dash;
    private int _width = 1;

    public PenConfig(GroupBox parent, string label, int x, ref int y) : this(parent, label, x, ref y, new Poderosa.UI.ColorButton()) {
    }
    private PenConfig(GroupBox parent, string label, int x, ref int y, Poderosa.UI.ColorButton b) : base(parent, label, x, ref y, b) {
      _button = b;
      _dash = new ComboBox();
      _dash.DropDownStyle = ComboBoxStyle.DropDownList;
      _dash.Items.AddRange(new object[] { "実線", "点線" });
      _dash.SelectedIndex = 0;
      _dash.Bounds = new Rectangle(b.Right + 8, b.Top, 64, 22);
      parent.Controls.Add(_dash);
    }
    public BPenStyle SelectedPen {
      get { return new BPenStyle(_button.SelectedColor, _dash.SelectedIndex == 1 ? BPenStyle.DashStyle.Dot : BPenStyle.DashStyle.Solid, _width); }
      set {
        _button.SelectedColor = value.color;
        _dash.SelectedIndex = value.dash == BPenStyle.DashStyle.Dot ? 1 : 0;
        _width = value.width;
      }
    }
  }
}
