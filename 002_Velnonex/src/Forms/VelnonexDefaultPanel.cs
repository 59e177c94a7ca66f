/*
 * Panel with optimized double buffering, painting everything during WM_PAINT.
 */
using System.Windows.Forms;

namespace Velnonex.Forms {
  public class VelnonexDefaultPanel : Panel {
    public VelnonexDefaultPanel() {
      SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
    }
  }
}
