using System.Drawing;
using System.Windows.Forms;
using Brarevan.LocationOperation;
using Sansa.Runtime;

namespace Velnonex.Forms {
  /// <summary>
  /// A painted part of a view that has no window of its own.
  /// </summary>
  public interface IVelnonexLightWeightControl {
    void Paint(Graphics g, Rectangle clip);
    void Dispose();
    RectOp RectOp { get; }
    void SetParent(Control c);
    DoubleTimer DataAnimationTimer { get; }
    double AnimationTimeSec { get; set; }
  }
}
