using System.Windows.Forms;

namespace Velnonex.Forms {
  /// <summary>
  /// Base of the program's dialogs; double-buffered like VelnonexDefaultPanel.
  /// </summary>
  public class VelnonexDefaultForm : Form {
    public VelnonexDefaultForm() {
      SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
    }
  }
}
