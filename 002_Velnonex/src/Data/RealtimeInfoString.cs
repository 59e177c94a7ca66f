using System;

namespace Velnonex.Data {
    /// <summary>
    /// 現在値ボードの一項目です。値と表示文字列、一つ前の値と文字列、変化の向きを持ちます。
    /// </summary>
    public abstract class RealtimeInfoStringBase {
        public enum MoveT {
            Stable,
            FadeIn,
            FadeOut,
            Up,
            Down,
            Increasing = Up,
            Decreasing = Down
        }

        protected string _currentString;
        protected string _prevString;
        protected MoveT _move;
        protected int _updateCount;

        public string CurrentString { get { return _currentString; } }
        public string PrevString { get { return _prevString; } }
        public MoveT Move { get { return _move; } }
        public bool IsEmpty { get { return _currentString == null; } }
        /// <summary>
        /// 値が設定されるたびに増えます。CurrentPriceInfoの変化回数に使われます。
        /// </summary>
        public int UpdateCount { get { return _updateCount; } }

        public abstract void SetEmpty();
    }

    public class RealtimeInfoString<T> : RealtimeInfoStringBase {
        private T _value;
        private T _prevValue;
        private int _spread;

        public T Value { get { return _value; } }
        public T PrevValue { get { return _prevValue; } }
        public int Spread { get { return _spread; } }

        public void SetValue(T value) {
            SetValue(value, value is Velnonex.Values.BV ? Velnonex.Values.BV.DefaultFormat((Velnonex.Values.BV)(object)value) : Convert.ToString(value));
        }
        public void SetValue(T value, int spread, string text) {
            _spread = spread;
            SetValue(value, text);
        }
        public void SetValue(T value, string text) {
            if (IsEmpty)
                _move = MoveT.FadeIn;
            else {
                IComparable c = value as IComparable;
                int d = c != null ? c.CompareTo(_value) : (Equals(value, _value) ? 0 : 1);
                _move = d > 0 ? MoveT.Up : d < 0 ? MoveT.Down : MoveT.Stable;
            }
            _prevValue = _value;
            _prevString = _currentString;
            _value = value;
            _currentString = text;
            _updateCount++;
        }
        public override void SetEmpty() {
            _move = IsEmpty ? MoveT.Stable : MoveT.FadeOut;
            _prevValue = _value;
            _prevString = _currentString;
            _value = default(T);
            _currentString = null;
            _updateCount++;
        }
        public override string ToString() {
            return _currentString;
        }
    }
}
