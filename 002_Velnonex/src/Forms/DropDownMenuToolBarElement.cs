using System;
using System.Drawing;
using Poderosa;
using Poderosa.Commands;
using Poderosa.Forms;
using Poderosa.Plugins;

namespace Velnonex.Forms {
  /// <summary>
  /// Toolbar button that drops down the menu groups registered at an extension point; they are
  /// read each time the menu opens.
  /// </summary>
  public class DropDownMenuToolBarElement : IToolBarDropDownButton {
    private IExtensionPoint _menuPoint;
    private string _text;
    private Image _icon;

    public DropDownMenuToolBarElement(IExtensionPoint menuPoint, string text, int iconIndex) {
      _menuPoint = menuPoint;
      _text = text;
      _icon = VelnonexRoot.CommonIcons.LargeSessions.GetBitmap(iconIndex);
    }

    public Image Icon { get { return _icon; } }
    public string Text { get { return _text; } }
    public string ToolTipText { get { return _text; } }
    public bool IsEnabled(ICommandTarget target) { return true; }
    public IPoderosaMenuGroup[] MenuGroups {
      get { return (IPoderosaMenuGroup[])_menuPoint.GetExtensions(); }
    }

    public IAdaptable GetAdapter(Type adapter) {
      return BUtil.DefaultGetAdapter(this, adapter);
    }
  }
}
