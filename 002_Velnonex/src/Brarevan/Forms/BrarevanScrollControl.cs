/*
 * Wraps a WinForms ScrollBar so that it shows a window of ViewSize items over TotalSize items.
 * Both sizes start at zero, so every position reads as all visible until SetRange supplies real
 * sizes. Most position setters come in pairs. The plain setter raises _valueChangeBlock around its
 * change, so ScrollValueUIChanged fires only for moves made through the control. The WithEvent
 * variant lets that event fire. The H and V subclasses only choose the control type and the dock
 * side.
 */
using System;
using System.Windows.Forms;

namespace Brarevan.Forms {
    public class BrarevanScrollBar {
        int _viewSize;
        int _totalSize;
        /// <summary>
        /// True while this class is moving the bar itself, and OnValueChanged then swallows the
        /// ValueChanged notification.
        /// </summary>
        bool _valueChangeBlock;

        System.Windows.Forms.ScrollBar _scrollBar;

        #region (生成)
        public BrarevanScrollBar(System.Windows.Forms.ScrollBar sb, System.Windows.Forms.DockStyle dc) {
            _scrollBar = sb;
            _scrollBar.Dock = dc;
            _scrollBar.ValueChanged += OnValueChanged;
        }
        #endregion

        #region メンバ

        public Control AsControl {
            get { return _scrollBar; }
        }

        public int ViewSize {
            get { return _viewSize; }
        }

        public int TotalSize {
            get { return _totalSize; }
        }

        public int ScrollPosition {
            get {
                if (_totalSize <= _viewSize)
                    return 0;
                else
                    return _scrollBar.Value;
            }
        }

        /// <summary>
        /// Index of the last visible item. With total 100, view 30 and Value 70 this gives 99. When
        /// everything fits (total 10, view 30) it gives 9, and it gives -1 when total is 0.
        /// </summary>
        public int ScrollEndPosition {
            get {
                if (_totalSize <= _viewSize)
                    return _totalSize-1;
                else
                    return _scrollBar.Value + _viewSize - 1;
            }
        }

        public int ScrollMaximum {
            get {
                if (_totalSize <= _viewSize)
                    return 0;
                else
                    return _totalSize - _viewSize;
            }
        }

        public bool ScrollAllVisible {
            get {
                return _totalSize <= _viewSize;
            }
        }

        void OnValueChanged(object sender, EventArgs e) {
            if (_valueChangeBlock)
                return;
            if (ScrollValueUIChanged != null)
                ScrollValueUIChanged(this, e);
        }
        #endregion

        public event EventHandler ScrollValueUIChanged;

        public void SetRange(int viewsize, int totalsize) {
            // The old position and whether it sat at the end are read before the sizes change.
            // When the content previously fitted, both are 0, so atLast is true and a list that
            // grows starts at its end.
            int prev = ScrollPosition;
            bool atLast = (prev == ScrollMaximum);
            _viewSize = viewsize;
            _totalSize = totalsize;
            _valueChangeBlock = true;

            if (totalsize <= viewsize) {
                _scrollBar.Enabled = false;
                _scrollBar.Value = 0;
            }
            else {
                _scrollBar.Enabled = true;
                // Maximum is totalsize-1 and LargeChange is viewsize, so the highest value the
                // user can reach is Maximum-LargeChange+1, which equals ScrollMaximum. For
                // example, view 30 and total 100 give Maximum 99 and a top value of 70.
                _scrollBar.Maximum = totalsize - 1;
                _scrollBar.LargeChange = viewsize;
            }

            // A bar that was at the end is moved to the new end. Otherwise the old position is
            // kept but clamped, because a shrinking total can leave it past the new ScrollMaximum.
            if (atLast) {
                SetValueToMaximum();
            }
            else if (!ScrollAllVisible)
                _scrollBar.Value =Math.Min( prev,ScrollMaximum ); //Valueが変わったときにはValueChangedイベントが飛ぶ。
            _valueChangeBlock = false;
        }

        public void Disable() {
            // Zero sizes take the all-visible branch of SetRange, which disables the bar and
            // resets Value to 0.
            SetRange(0,0);
        }
        /// <summary>
        /// 最大値方向へスクロールさせます。
        /// </summary>
        public void SetValueToMaximum() {
            if (!ScrollAllVisible) {
                _valueChangeBlock = true;
                _scrollBar.Value = _totalSize - _viewSize;
                _valueChangeBlock = false;
            }
        }
        /// <summary>
        /// スクロール位置を最大値にします。
        /// </summary>
        public void SetValueToMaximumWithEvent() {
            if (!ScrollAllVisible) {
                _scrollBar.Value = _totalSize - _viewSize;
            }
        }
        public void SetScrollPosition(int value) {
            // Nothing is clamped here, so value must lie within the bar's Minimum..Maximum or the
            // ScrollBar throws ArgumentOutOfRangeException.
            if (!ScrollAllVisible) {
                _valueChangeBlock = true;
                _scrollBar.Value = value;
                _valueChangeBlock = false;
            }
        }
        public void SetScrollPositionWithEvent(int value) {
            if (!ScrollAllVisible) {
                _scrollBar.Value = value;
            }
        }
        /// <summary>
        /// スクロール位置を「末端位置」と解釈して動かします
        /// </summary>
        /// <param name="value"></param>
        public void SetScrollPositionByEnd(int value) {
            if (!ScrollAllVisible) {
                // Turns the last visible index into a first index. With view 30, an end of 99
                // gives 70, while an end of 10 gives -19, which is clamped to 0.
                value = value - _viewSize + 1;
                if (value < 0)
                    value = 0;

                _valueChangeBlock = true;
                _scrollBar.Value = value;
                _valueChangeBlock = false;
            }
        }
        public void Dispose() {
            _scrollBar.Dispose();
        }
    }

    /// <summary>
    /// 便利なHスクロールバー
    /// </summary>
    public class BrarevanHScrollBar : BrarevanScrollBar {
        public BrarevanHScrollBar()
            : base(new HScrollBar(), DockStyle.Bottom) {
        }
    }

    /// <summary>
    /// 便利なVスクロールバー
    /// </summary>
    public class BrarevanVScrollBar : BrarevanScrollBar {
        public BrarevanVScrollBar()
            : base(new VScrollBar(), DockStyle.Right) {
        }
    }
}
