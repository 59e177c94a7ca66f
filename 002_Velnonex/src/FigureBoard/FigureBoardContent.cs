/*
 * Lays out and paints the items of a session's document as a grid of fixed-size boxes in a form,
 * and animates value changes. FigureBoardSession creates it, calls Attach with each new form and
 * forwards Paint and Resize to OnPaint and OnResize. Attach measures text once to fix the item
 * height, and LayoutItems then computes the column count and first-item position that OnPaint uses
 * to place each item. StartAnimation, reachable through UpdateNotifyDelegate, starts a short timer
 * whose value OnPaint passes as progress for items whose value is changing; while the document is
 * loading, a waiting mark is drawn instead.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Poderosa;
using Poderosa.Toolkit;

using Velnonex.Drawing;
using Velnonex.Data;
using Velnonex.Environment;
using Sansa.Runtime;

namespace Velnonex.FigureBoard {
    public class FigureBoardContent : IDisposable {
        private FigureBoardSession _session;
        private FigureBoardSessionSettings _settings;
        private FigureBoardItemDrawing _drawing;
        private Form _container;
        private DataThreadToMainThread _updateNotifyDelegate;
        /// <summary>
        /// Static, so one waiting mark is shared by every board.
        /// </summary>
        protected static WaitingMark _waitingMark = new WaitingMark();
        private DoubleTimer _dataAnimationTimer;

        public FigureBoardContent(FigureBoardSession sess) {
            _session = sess;
            _settings = new FigureBoardSessionSettings();
            _drawing = new FigureBoardItemDrawing();
            // Invoking this wrapper runs StartAnimation; callers get it from UpdateNotifyDelegate.
            _updateNotifyDelegate = new DataThreadToMainThread(delegate() { StartAnimation(); });
            _renderedAdjusted = false;
            IPlatformBridge platform = VelnonexPlugin.Instance.SansaPlatform;
            VelnonexPlugin.Instance.SansaPlatform.AssureStart();
            // The timer gets two handlers: the first resets it to run from 0.0 to 1.0 over the
            // tick count of 0.5 seconds on the root timer, and InvalidateAll repaints the form.
            // OnPaint reads its value as animation progress.
            _dataAnimationTimer = new DoubleTimer(platform,
                new DTimerHandler(delegate() {
                    _dataAnimationTimer.reset(0.0, 1.0, platform.getRootTimer().secondToTick(0.5));
                }, InvalidateAll));
        }

        private bool _renderedAdjusted; //これにより一度だけItemSizeのHeightをDrawingSettingsにより調整する。
        public void Attach(Form parent) {
            _container = parent;
            // Measuring needs a Graphics from a real form, so it happens here rather than in the
            // constructor; the flag keeps a later Attach, as after a resume with a new form, from
            // measuring again.
            if (!_renderedAdjusted) {
                Graphics g = _container.CreateGraphics();
                _drawing.Settings.CreateByGraphics(g);
                // The item height becomes the label band plus the price band, truncated to int, so
                // each box fits what FigureBoardItemDrawing.Draw paints.
                _settings.itemSize.Height = (int)(_drawing.Settings.labelHeight + _drawing.Settings.priceHeight);
                g.Dispose();
                _renderedAdjusted = true;
            }

            LayoutItems(parent.ClientRectangle);
        }

        //タブや再び非アクティブになったフォームをアクティブにした際に呼ばれる
        public void OnPaint(PaintEventArgs args) {
            try {
                Graphics g = args.Graphics;
                Rectangle clip = args.ClipRectangle;
                FigureBoardDocument doc = _session.Document;

                // Returns true for any status other than Complete, so items are painted only once
                // the document is complete.
                if (PaintIncompleteCases(args))
                    return;

                // With no running animation the progress is 1, the final state; items whose
                // ValueChanging is false always get 1 below.
                float dataAnmDelta = _dataAnimationTimer.IsActive() ? (float)_dataAnimationTimer.value() : 1;

                for (int i = 0; i < doc.ItemCount; i++) {
                    // Items fill rows left to right: with 3 columns, item 7 goes to column 7 % 3 =
                    // 1 and row 7 / 3 = 2. Only items meeting the clip rectangle are drawn.
                    float pos_x = _firstItemPos.X + (_settings.itemSize.Width + _settings.itemMargin) * (i % _itemCountX);
                    float pos_y = _firstItemPos.Y + (_settings.itemSize.Height + _settings.itemMargin) * (i / _itemCountX);
                    Rectangle item_rect = new Rectangle((int)pos_x, (int)pos_y, _settings.itemSize.Width, _settings.itemSize.Height);
                    if (clip.IntersectsWith(item_rect)) {
                        FigureBoardItem item = doc.ItemAt(i);
                        _drawing.Draw(g, item, new PointF(pos_x, pos_y), _settings.itemSize.Width, item.ValueChanging ? dataAnmDelta : 1);
                    }
                }

            } catch (Exception ex) {
                // Paint errors are reported and swallowed so the form stays usable.
                RuntimeUtil.ReportException(ex);
            }
        }

        public void OnResize() {
            LayoutItems(_container.ClientRectangle);
            _container.Invalidate();
        }

        //閉じられたときに呼ばれる
        public void Dispose() {
            _dataAnimationTimer.Abort();
        }

        public DataThreadToMainThread UpdateNotifyDelegate {
            get {
                return _updateNotifyDelegate;
            }
        }

        public void StartAnimation() {
            // When animation is disabled in preferences, or the timer is already running, it only
            // repaints; a running animation is not restarted.
            if (VelnonexRoot.FixedPreferences.Chart.EnableFigureBoardAnimation && !_dataAnimationTimer.IsActive())
                _dataAnimationTimer.Initialize();
            else
                InvalidateAll();
        }

        private void InvalidateAll() {
            // Null until the first Attach, so a notification before the form exists is ignored.
            if (_container != null)
                _container.Invalidate();
        }

        private bool PaintIncompleteCases(PaintEventArgs args) {
            Graphics g = args.Graphics;

            switch (_session.Document.DocumentStatus) {
                case VelnonexDocumentStatus.Complete:
                    return false;
                case VelnonexDocumentStatus.Loading:
                    int wm_r = _waitingMark.Radius;
                    // The mark is drawn only when the clip touches the square of side twice its
                    // radius centred in the client area; its phase comes from the current
                    // root-timer tick.
                    if (args.ClipRectangle.IntersectsWith(DrawingUtil.CenterPointToRect(DrawingUtil.RectCenterPoint(_container.ClientRectangle), wm_r + wm_r, wm_r + wm_r))) {
                        using (HighQualityDrawingSupport hq = new HighQualityDrawingSupport(g))
                            _waitingMark.Draw(g, DrawingUtil.RectCenterPoint(_container.ClientRectangle), VelnonexPlugin.Instance.SansaPlatform.getRootTimer().getTick());
                    }
                    return true;
            }

            // Any other status also suppresses item painting, without drawing anything.
            return true;
        }

        //幅x高さから最適なカラム数を計算し、アイテムを配置する
        private void LayoutItems(Rectangle client_rect) {
            Size item_arrangement = new Size(_settings.itemSize.Width + _settings.itemMargin, _settings.itemSize.Height + _settings.itemMargin);
            //8は左右のマージンの合計としておく
            _itemCountX = Math.Min(_session.Document.ItemCount, Math.Max(1, (client_rect.Width - 8) / item_arrangement.Width));
            // The row is centred: continuing the example, X = (250 - 200 - 4) / 2 = 23, using
            // integer division.
            _firstItemPos.X = (client_rect.Width - _settings.itemSize.Width * _itemCountX - _settings.itemMargin * (_itemCountX - 1)) / 2;
            _firstItemPos.Y = 4;
        }

        private PointF _firstItemPos;
        private int _itemCountX;
    }

}
