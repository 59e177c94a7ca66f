/*
 * Label that sets the text rendering hint before each base paint: ClearType grid fitting when
 * ClearType is true, otherwise the system default.
 */
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Velnonex.Forms {
  internal class ClearTypeAwareLabel : Label {
    private bool _clearType;

    public bool ClearType {
      get { return _clearType; }
      set { _clearType = value; }
    }

    protected override void OnPaint(PaintEventArgs args) {
      args.Graphics.TextRenderingHint = _clearType ? TextRenderingHint.ClearTypeGridFit : TextRenderingHint.SystemDefault;
      base.OnPaint(args);
    }
  }
}
