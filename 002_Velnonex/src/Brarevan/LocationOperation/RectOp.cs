/*
 * Root of a push-style chain where each operation receives a rectangle through Rect and decides
 * what to pass on. EmptyUnlessPositive keeps zero X or Y: (0, 0, 3, 4) survives, (0, 0, 0, 4)
 * becomes empty.
 */
namespace Brarevan.LocationOperation {
    public abstract class RectOp {
        public delegate bool RuntimeBool();
        public delegate int RuntimeInt();

        /// <summary>
        /// 位置が負、または幅・高さが正でない場合はEmptyを返す。
        /// </summary>
        /// <returns></returns>
        protected static System.Drawing.Rectangle EmptyUnlessPositive(System.Drawing.Rectangle rect) {
            return rect.X >= 0 && rect.Y >= 0 && rect.Width > 0 && rect.Height > 0 ? rect : System.Drawing.Rectangle.Empty;
        }
        public abstract void Rect(System.Drawing.Rectangle rect);
    }
}
