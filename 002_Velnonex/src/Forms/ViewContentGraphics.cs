/*
 * Base class for chart drawing surfaces that redraw after data changes and can animate the change
 * over time. Subclasses build the scale, paint and handle invalidation on each tick, and must call
 * Init with their scale info before BeginDataUpdate or EndDataUpdate, because both forward to it.
 * A data update is wrapped in BeginDataUpdate and EndDataUpdate. The end call rebuilds the scale,
 * starts the animation timer if it is idle and invalidates the container. DataUpdateDirect instead
 * aborts any animation and redraws at once.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Poderosa;
using Sansa.Runtime;
using Brarevan.LocationOperation;
namespace Velnonex.Forms {
    /// <summary>
    /// どんな絵かく要素でもいいのだが、ショーメ的なスクロール、データアニメーションを時間軸に対して行う
    /// measure, resize<=ローソク足チャート等では、グラフの大きさ・レイアウトが変更されることがある
    /// </summary>
    public abstract class ViewContentGraphics : IVelnonexLightWeightControl {
        #region Fields
        protected Control _container; //基本的に、ビューのボディ(上やしたにバーがないもの
        protected RectOp _rectangleOperator;
        /// <summary>
        /// Flags are only OR-ed into this field in this class and are never cleared here.
        /// </summary>
        protected GraphUpdateReason _updateReason;
        protected DoubleTimer _dataAnimationTimer;
        protected double _animationTimeSec;
        private GraphScaleInfoBase _scaleInfoBase;
        private bool _duringDataUpdate;
        #endregion

        #region Methods
        public abstract void Dispose();
        /// <summary>
        /// 絵を描く
        /// </summary>
        public abstract void Paint(Graphics g, Rectangle clip);
        //測定したりして、　必要に応じてBeginData EndData1
        protected abstract void BuildScaleInfo();
        protected abstract void InvalidateForDataAnimationTick();
        #endregion Methods

        //-------------------public:std要素

        public ViewContentGraphics(IPlatformBridge platform, Control container) {
            _container = container;
            _updateReason = GraphUpdateReason.Direct;
            _animationTimeSec = 0.5;

            // The lambda reads _dataAnimationTimer and _animationTimeSec when it runs, not now. So
            // the field assigned below is available then, and a changed AnimationTimeSec applies
            // to the next run. It resets the timer to run from 0 to 1 over that many seconds,
            // converted to root-timer ticks.
            DTimerHandler hnd = new DTimerHandler(() => {
                _dataAnimationTimer.reset(0, 1, platform.getRootTimer().secondToTick(this._animationTimeSec));

            }, OnDataAnimationTick);
            hnd.SetEnd(OnEndAnimation);
            _dataAnimationTimer = new DoubleTimer(platform, hnd);
        }
        protected void Init(GraphScaleInfoBase scale) {
            _scaleInfoBase = scale;
        }

        //---------------------------- public:IVelnonexLightWeightControl
        //それぞれ、必要値をいれる。--------------------
        /// <summary>
        /// データアニメーションが必要な場合はここを参照する
        /// </summary>
        public DoubleTimer DataAnimationTimer { get { return _dataAnimationTimer; } }
        public double AnimationTimeSec {
            get { return _animationTimeSec; }
            set { _animationTimeSec = value; }
        }
        public RectOp RectOp { get { return _rectangleOperator; } }
        public void SetParent(Control c) {
            _container = c;
            // An animation started for the previous container is stopped when the parent changes.
            if (_dataAnimationTimer.IsActive())
                _dataAnimationTimer.Abort();
        }
        protected virtual void OnEndAnimation() { }
        //同じ位置で、再測定はされない
        public void BeginDataUpdate() {
            _scaleInfoBase.BeginDataUpdate();
            _duringDataUpdate = true;
        }
        /// <summary>
        /// LWSimpleの場合は再測定もおこなわれる(データは足されているか、変更されている可能性がある
        /// グラフィックスオブジェクトの再描画はされない
        /// </summary>
        public void EndDataUpdate() {
            _updateReason |= GraphUpdateReason.Data;

            BuildScaleInfo();
            //AnimationStartの保存をここでする。
            if (!_dataAnimationTimer.IsActive())
                _dataAnimationTimer.Initialize();
            _scaleInfoBase.EndDataUpdate();

            _container.Invalidate();
            _duringDataUpdate = false;
        }
        //-------------------public:他の描画物との整合性の問題
        public void DataUpdateDirect() {
            if (_container == null) return;
            _updateReason |= GraphUpdateReason.Direct;

            if (_dataAnimationTimer.IsActive()) {
                _dataAnimationTimer.Abort();
            }
            BuildScaleInfo();
            _container.Invalidate();
        }
        public void BuildScaleInfoDirect(Rectangle rect) {
            // _rectangleOperator is never assigned in this class, so a subclass must set it before
            // this is called.
            _rectangleOperator.Rect(rect);
            BuildScaleInfo();
        }

        //--------------------
        private void OnDataAnimationTick() {
            try {
                
                InvalidateForDataAnimationTick();
            } catch (Exception err) {
                RuntimeUtil.ReportException(err);
            }
        }

        protected void InvalidateRect(BRect rect) {
            if (_container != null) _container.Invalidate(rect.Value);
        }

    }
}
