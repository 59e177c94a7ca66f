/*
 * Static helpers that style dialog forms and build preset WinForms controls. The dialog methods
 * set the icon, hide the form from the taskbar, turn off the minimize and maximize boxes, and pick
 * a border style. The modeless variants also set the owner and center the form over it, but only
 * while the form is hidden. Each factory returns a new control with its text, alignment, style and
 * handler already set. No state is shared between calls, and the combo box helpers select the
 * first item, or index -1 when the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using Cyritia.Hermes;

namespace Velnonex.Forms {
  public static class FormUtil {
    /// <summary>
    /// CenterParent places the dialog over its parent when it is shown modally, so no location is
    /// computed here.
    /// </summary>
    public static void AdjustStyleForModalDialog(Form f) {
      f.Icon = VelnonexRoot.CommonIcons.AppIcon16;
      f.ShowInTaskbar = false;
      f.StartPosition = FormStartPosition.CenterParent;
      f.MaximizeBox = false;
      f.MinimizeBox = false;
      f.FormBorderStyle = FormBorderStyle.FixedDialog;
    }
    
    /// <summary>
    /// Only a hidden form is recentered, so restyling a visible dialog leaves it where the user put
    /// it. Manual start position keeps the Location set by SetLocationToCenter when the form is
    /// shown.
    /// </summary>
    public static void AdjustStyleForModelessSizableDialog(Form f, Form owner) {
      f.Icon = VelnonexRoot.CommonIcons.AppIcon16;
      f.ShowInTaskbar = false;
      f.Owner = owner;
      if (! f.Visible) {
        SetLocationToCenter(f, owner);
      }
      f.StartPosition = FormStartPosition.Manual;
      f.MaximizeBox = false;
      f.MinimizeBox = false;
      f.FormBorderStyle = FormBorderStyle.Sizable;
    }

    public static void AdjustStyleForModelessFixedDialog(Form f, Form owner) {
      f.Icon = VelnonexRoot.CommonIcons.AppIcon16;
      f.ShowInTaskbar = false;
      f.Owner = owner;
      if (! f.Visible) {
        SetLocationToCenter(f, owner);
      }
      f.StartPosition = FormStartPosition.Manual;
      f.MaximizeBox = false;
      f.MinimizeBox = false;
      f.FormBorderStyle = FormBorderStyle.FixedDialog;
    }

    /// <summary>
    /// Unlike SetLocationToCenter, this does not clamp. For rc (100,50,800,600) and a 400x300 form
    /// the result is (300,200); a form larger than rc gets coordinates left of or above rc.
    /// </summary>
    public static void AdjustFormLocationToCenter(Form f, Rectangle rc) {
      f.Location = new Point(
        rc.X + (rc.Width - f.Width) / 2,
        rc.Y + (rc.Height- f.Height) / 2
      );
    }

    public static Button CreateOKButton() {
      return new Button() {
        Text = "OK", 
        FlatStyle = FlatStyle.System,
        DialogResult = DialogResult.OK
      };
    }
    
    /// <summary>
    /// The DialogResult still closes a modal dialog; the handler runs in addition to that.
    /// </summary>
    public static Button CreateOKButton(EventHandler click) {
      Button btn = CreateOKButton();
      btn.Click += click;
      return btn;
    }
    
    public static Button CreateCancelButton() {
      return new Button() {
        Text = "キャンセル", 
        FlatStyle = FlatStyle.System,
        DialogResult = DialogResult.Cancel
      };
    }
    
    public static Button CreateCancelButton(EventHandler click) {
      Button btn = CreateCancelButton();
      btn.Click += click;
      return btn;
    }
    
    public static Label CreateLabel(String text) {
      return new Label {
        Text = text,
        TextAlign = ContentAlignment.MiddleLeft,
        FlatStyle = FlatStyle.Flat
      };
    }
    
    public static Label CreateLabelVT(String text) {
      return new Label {
        Text = text,
        TextAlign = ContentAlignment.TopLeft,
        FlatStyle = FlatStyle.Flat
      };
    }

    /// <summary>
    /// An empty label that shows only its sunken border, so the size the caller gives it decides
    /// the shape of the separator.
    /// </summary>
    public static Label CreateSeparatorAsLabel() {
      return new Label {
        Text = "",
        BorderStyle = BorderStyle.Fixed3D
      };
    }
    
    /// <summary>
    /// The label takes its size from the image, so img must not be null.
    /// </summary>
    public static Label CreateImageLabel(Image img) {
      return new Label {
        Size = img.Size,
        Image = img,
        BorderStyle = BorderStyle.None
      };
    }
    
    public static RadioButton CreateRadioButton(String text, EventHandler checked_handler) {
      RadioButton ret = new RadioButton();
      ret.FlatStyle = FlatStyle.System;
      ret.Text = text;
      ret.CheckedChanged += checked_handler;
      return ret;
    }
    
    public static ComboBox CreateComboBox() {
      // The cast passes a null array, which the overload below treats as having no items, giving
      // an empty list with no selection.
      return CreateComboBox((String[])null);
    }
    
    /// <summary>
    /// DropDownList limits the choice to the listed items.
    /// </summary>
    public static ComboBox CreateComboBox(params String[] items) {
      ComboBox ret = new ComboBox();
      ret.DropDownStyle = ComboBoxStyle.DropDownList;
      
      if (items != null) {
        foreach (String item in items) {
          ret.Items.Add(item);
        }
      }
      
      // With ("A","B") index 0 is selected; with no items it is -1, since 0 would be out of range.
      ret.SelectedIndex = (ret.Items.Count == 0) ? -1 : 0;
      
      return ret;
    }
    
    /// <summary>
    /// The handler runs on MouseUp. An image is assigned only when one is given, and the colors are
    /// fixed for each button state.
    /// </summary>
    public static RibbonMenuButton CreateRibbonMenuButton(String text, Image image, MouseEventHandler click_handler) {
      RibbonMenuButton ret = new RibbonMenuButton();
      ret.Text = text;
      ret.ShowBase = RibbonMenuButton.showbase.Yes;
      ret.TextAlign = ContentAlignment.BottomCenter;
      ret.MouseUp += click_handler;
      if (image != null) {
        ret.Image = image;
      }
      ret.ColorBase = Color.FromArgb(189, 205, 230);
      ret.ColorOn = Color.FromArgb(233, 204, 88);
      ret.ColorChecked = Color.FromArgb(233, 204, 88);
      ret.ColorCheckedOn = Color.FromArgb(236, 209, 47);
      ret.ColorPress = Color.FromArgb(240, 213, 15);
      return ret;
    }

    /// <summary>
    /// Text-only variant with the text aligned left; it sets the same colors as
    /// CreateRibbonMenuButton.
    /// </summary>
    public static RibbonMenuButton CreateRibbonTextButton(String text, MouseEventHandler click_handler) {
      RibbonMenuButton ret = new RibbonMenuButton();
      ret.ShowBase = RibbonMenuButton.showbase.Yes;
      ret.Text = text;
      ret.TextAlign = ContentAlignment.MiddleLeft;
      ret.MouseUp += click_handler;
      ret.ColorBase = Color.FromArgb(189, 205, 230);
      ret.ColorOn = Color.FromArgb(233, 204, 88);
      ret.ColorChecked = Color.FromArgb(233, 204, 88);
      ret.ColorCheckedOn = Color.FromArgb(236, 209, 47);
      ret.ColorPress = Color.FromArgb(240, 213, 15);
      return ret;
    }
    
    /// <summary>
    /// Sets only the base, hover and press colors, so the checked colors keep the control's
    /// defaults.
    /// </summary>
    public static RibbonMenuButton CreateRibbonCommandButton(String text, Image image, MouseEventHandler click_handler) {
      RibbonMenuButton ret = new RibbonMenuButton();
      ret.ShowBase = RibbonMenuButton.showbase.Yes;
      ret.Text = text;
      ret.TextAlign = ContentAlignment.BottomCenter;
      ret.MouseUp += click_handler;
      if (image != null) {
        ret.Image = image;
      }
      ret.ColorBase = Color.FromArgb(189, 205, 230);
      ret.ColorOn = Color.FromArgb(233, 204, 88);
      ret.ColorPress = Color.FromArgb(240, 213, 15);
      return ret;
    }

    public static Button CreateImageAndTextButton(Image img, String text, EventHandler click) {
      Button ret = new Button();
      ret.Image = img;
      ret.ImageAlign = ContentAlignment.MiddleLeft;
      ret.Text = text;
      ret.TextAlign = ContentAlignment.MiddleCenter;
      ret.Click += click;
      return ret;
    }
    
    /// <summary>
    /// A CheckBox drawn as a button stays pressed while checked, so it acts as a toggle. The image
    /// is placed left only when one is given.
    /// </summary>
    public static CheckBox CreateImageAndTextToggleButton(Image img, String text, EventHandler click) {
      CheckBox ret = new CheckBox();
      ret.Appearance = Appearance.Button;
      ret.Text = text;
      ret.TextAlign = ContentAlignment.MiddleRight;
      if (img != null) {
        ret.Image = img;
        ret.ImageAlign = ContentAlignment.MiddleLeft;
      }
      ret.Click += click;
      return ret;
    }
    
    public static Button CreateTextButton(String text, EventHandler click) {
      Button ret = new Button();
      ret.Text = text;
      ret.Click += click;
      ret.FlatStyle = FlatStyle.System;
      return ret;
    }
    
    /// <summary>
    /// Only the top-left corner is clamped. With the owner at (10,10) sized 200x100 and a 400x300
    /// target, the point (-90,-90) becomes (0,0). The right and bottom edges may still extend past
    /// the screen.
    /// </summary>
    public static void SetLocationToCenter(Form target, Form owner) {
      Point pt = new Point(
        owner.Left + (owner.Width  - target.Width) / 2,
        owner.Top  + (owner.Height - target.Height) / 2
      );
      if (pt.X < 0) {
        pt.X = 0;
      }
      if (pt.Y < 0) {
        pt.Y = 0;
      }
      
      target.Location = pt;
    }

    /// <summary>
    /// Centers on the primary screen only. For a 1920x1080 screen and an 800x600 size, the result
    /// is (560,240,800,600).
    /// </summary>
    public static Rectangle CenterRectForScreen(Size size) {
      Size s = Screen.PrimaryScreen.Bounds.Size;
      return new Rectangle(
        (s.Width  - size.Width) / 2,
        (s.Height - size.Height) / 2,
        size.Width,
        size.Height
      );
    }
    
    /// <summary>
    /// Replaces all existing items; values must not be null because its Length is read.
    /// </summary>
    public static void SetComboBoxCandidates(ComboBox box, String[] values) {
      box.Items.Clear();
      box.Items.AddRange(values);
      box.SelectedIndex = (values.Length == 0) ? -1 : 0;
    }

public static Control CreateCustomPaintControl(PaintEventHandler paint) {
  Label ret = new Label();
  ret.BorderStyle = BorderStyle.None;
  ret.Paint += paint;
  return ret;
}

/// <summary>
/// Index is set to the current item count, which is the position the item takes when it is appended
/// below.
/// </summary>
public static MenuItem AddMenuItem(Menu parent, string text, EventHandler handler) {

  MenuItem item = new MenuItem();

  item.Text = text;
  item.Index = parent.MenuItems.Count;
  item.Click += handler;
  parent.MenuItems.Add(item);
  return item;

}

  }
}
