/*
 * Transforms each incoming rectangle with Operate and forwards it to the trunk. Empty input skips
 * Operate, results with negative position or non-positive size become Rectangle.Empty, and nothing
 * is forwarded without a trunk.
 */
namespace Brarevan.LocationOperation.Internal {
    public abstract class UnaryRectOp : TrunkRectOp {
        protected abstract System.Drawing.Rectangle Operate(System.Drawing.Rectangle rect);

        public override void Rect(System.Drawing.Rectangle rect) {
            if (_trunk != null) {
                if (rect.IsEmpty)
                    _trunk.Rect(rect);
                else
                    _trunk.Rect(EmptyUnlessPositive(Operate(rect)));
            }
        }
    }
}
