/*
 * Unary step whose Operate returns the rectangle unchanged before the trunk receives it.
 */
namespace Brarevan.LocationOperation.Internal {
    public abstract class NOPRectOp : UnaryRectOp {
        protected override System.Drawing.Rectangle Operate(System.Drawing.Rectangle rect) {
            return rect;
        }
    }
}
