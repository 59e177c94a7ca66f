/*
 * Wraps a System.Drawing.Rectangle in a mutable reference object so that several holders can share
 * and update one rectangle. Its value changes through Set, the Left/Top/Width/Height setters, or
 * the delegate returned by Handler, which writes whatever rectangle it is given into the wrapped
 * value, so NotifyRectangleOperator code can push a computed result here. Right and Bottom are
 * exclusive edges (Left + Width, Top + Height), and the Contains helpers follow that rule.
 */
using System;
using Brarevan.LocationOperation.Internal;

namespace Brarevan.LocationOperation {
    public class BRect {
        private System.Drawing.Rectangle _value;

        public BRect() {
            // Each constructor builds the Handler delegate bound to this instance, so Handler is
            // never null.
            _handler = new NotifyRectangleOperator.D(Notify);
        }

        public BRect(System.Drawing.Rectangle rect) {
            _value = rect;
            _handler = new NotifyRectangleOperator.D(Notify);
        }

        public BRect(System.Drawing.Point topleft, System.Drawing.Size size) {
            _value = new System.Drawing.Rectangle(topleft, size);
            _handler = new NotifyRectangleOperator.D(Notify);
        }

        public override string ToString() {
            return _value.ToString();
        }
        private void Notify(System.Drawing.Rectangle r) {_value = r;}

        public System.Drawing.Rectangle Value {
            get { return _value; }
        }

        public bool IsEmpty {
            get { return _value.IsEmpty; }
        }

        NotifyRectangleOperator.D _handler;
        public NotifyRectangleOperator.D Handler {
            get { return _handler; }
        }


        //変更
        public void Set(int left, int top, int width, int height) {
            // _value is a struct field, so assigning its members changes the stored rectangle in
            // place.
            _value.X = left;
            _value.Y = top;
            _value.Width = width;
            _value.Height = height;
        }
        public void Set(System.Drawing.Rectangle rect) { _value = rect; }

        public int Left {
            get { return _value.Left; }
            set { _value.X = value; }
        }

        public int Right {
            get { return _value.Right; }
        }

        public int Top {
            get { return _value.Top; }
            set { _value.Y = value; }
        }

        public int Bottom {
            get { return _value.Bottom; }
        }

        public int Width {
            get { return _value.Width; }
            set { _value.Width = value; }
        }

        public int Height {
            get { return _value.Height; }
            set { _value.Height = value; }
        }

        /// <summary>
        /// 中心点を求める
        /// </summary>
        public int CenterX {
            // Integer division rounds toward zero: Left 10 and Width 5 give CenterX 12.
            get { return _value.Left + _value.Width / 2; }
        }
        public int CenterY {
            get { return _value.Top + _value.Height / 2; }
        }

        //派生
        public bool Contains(System.Drawing.Point p) {
            return _value.Contains(p);
        }
        public bool ContainsX(int x) {
            // Half-open range: with Left 10 and Width 5, x from 10 to 14 is inside and 15 is not.
            return _value.Left <= x && x < _value.Right;
        }
        public bool ContainsY(int y) {
            return _value.Top <= y && y < _value.Bottom;
        }

        public bool IntersectsWith(ref System.Drawing.Rectangle o) {
            return _value.IntersectsWith(o);
        }

        public bool IntersectsWith(ref System.Drawing.RectangleF o) {
            // Edges are compared inclusively, so a float rectangle whose Left equals this Right
            // counts as intersecting.
            if (_value.Right < o.Left)
                return false;
            if (_value.Left > o.Right)
                return false;
            if (_value.Bottom < o.Top)
                return false;
            if (_value.Top > o.Bottom)
                return false;
            return true;
        }

        public System.Drawing.Point GetCorner(RectCorner corner) {
            switch(corner) {
                case RectCorner.TopLeft: return new System.Drawing.Point(_value.Left, _value.Top);
                // Right and Bottom corners lie one unit past the last point inside the rectangle,
                // as Rectangle.Right and Bottom do.
                case RectCorner.TopRight: return new System.Drawing.Point(_value.Right, _value.Top);
                case RectCorner.BottomLeft: return new System.Drawing.Point(_value.Left, _value.Bottom);
                case RectCorner.BottomRight: return new System.Drawing.Point(_value.Right, _value.Bottom);
            }
            return new System.Drawing.Point(0, 0); //not reached
        }
    }
}
