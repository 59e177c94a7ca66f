/*
 * Base for operations that forward their results to one downstream RectOp, set or replaced by
 * Bind.
 */
namespace Brarevan.LocationOperation.Internal {
    public abstract class TrunkRectOp : RectOp {
        protected RectOp _trunk;

        public virtual void Bind(RectOp op) {
            _trunk = op;
        }

        public RectOp Trunk {
            get { return _trunk; }
        }
    }
}
