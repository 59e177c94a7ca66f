using System;
using System.Drawing;
using Poderosa;
using Poderosa.Commands;
using Poderosa.Forms;

namespace Velnonex.Forms {
  /// <summary>
  /// Toolbar button that runs a command, with its text beside the icon. The icon is given, or
  /// taken by index from the toolbar icons (VelnonexIcons.LargeSessions).
  /// </summary>
  public class DialogToolBarElement : IToolBarCommandButton {
    private string _text;
    private Image _icon;
    private IPoderosaCommand _command;

    public DialogToolBarElement(string text, Image icon, IPoderosaCommand command) {
      _text = text;
      _icon = icon;
      _command = command;
    }
    public DialogToolBarElement(string text, int iconIndex, IPoderosaCommand command)
      : this(text, VelnonexRoot.CommonIcons.LargeSessions.GetBitmap(iconIndex), command) {
    }

    public string Text { get { return _text; } }

    public ContentAlignment ImageAlign {
      get { return ContentAlignment.MiddleLeft; }
    }

    public Image Icon { get { return _icon; } }
    public bool IsEnabled(ICommandTarget target) { return _command.CanExecute(target); }
    public string ToolTipText { get { return _text; } }

    public IAdaptable GetAdapter(Type adapter) {
      return BUtil.DefaultGetAdapter(this, adapter);
    }
    public IPoderosaCommand Command { get { return _command; } }
  }
}
