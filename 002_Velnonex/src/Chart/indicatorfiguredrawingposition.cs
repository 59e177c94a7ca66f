/*
 * Keeps the indicator panel anchored to one corner of the chart rectangle by an offset and turns
 * that into a drawing point. Dragging is a call sequence. `StartDrag` records the start,
 * `GetDrawPoint` then follows the current screen mouse position unclamped, and `EndDrag` folds the
 * motion into the offset. `EndDrag` then re-anchors to whichever chart corner the panel's matching
 * corner is now nearest.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Brarevan.LocationOperation;

namespace Velnonex.Chart {
    /// <summary>IndicatorFigureDrawingの描画位置を管理する</summary>
    public class IndicatorFigureDrawingPosition {

        //このコントロールの左上はChartControlの左上からのオフセット。
        private RectCorner _posCorner; //上下左右どこ基準か
        private Point _posOffset; //オフセット
        private bool _dragging;
        private Point _dragStartPoint;

        /// <summary>
        /// Offset from a chart corner to the same corner of the panel, used to pick the nearest
        /// anchor.
        /// </summary>
        private struct SizeComp {
            public RectCorner corner;
            public Point offset;
            public void Set(RectCorner c, BRect chart_rect, BRect figure_rect) {
                corner = c;
                Point pc = chart_rect.GetCorner(corner);
                Point pf = figure_rect.GetCorner(corner);
                offset = new Point(pf.X - pc.X, pf.Y - pc.Y);
            }
        }

        public IndicatorFigureDrawingPosition() {
            _posCorner = RectCorner.BottomLeft;
            // Defaults to the bottom-left corner, 16 pixels right and 16 pixels up.
            _posOffset = new Point(16, -16);
        }

        public bool IsDragging {
            get {
                return _dragging;
            }
        }

        public void SetPosition(RectCorner corner, Point posOffset) {
            _posCorner = corner;
            _posOffset = posOffset;
        }

        /// <summary>
        /// Example: chart (0,0,400,300), BottomLeft, offset (16,-16), size 100x50. The corner
        /// (0,300) becomes (16,284), and subtracting the height gives (16,234).
        /// </summary>
        public Point GetDrawPoint(BRect chart_rect, Size size) {
            Point p = chart_rect.GetCorner(_posCorner);

            p.Offset(_posOffset);

            // Right and bottom anchors subtract the size, so the offset always measures between
            // matching corners.
            if (_posCorner == RectCorner.BottomRight || _posCorner == RectCorner.TopRight)
                p.X -= size.Width;
            if (_posCorner == RectCorner.BottomLeft || _posCorner == RectCorner.BottomRight)
                p.Y -= size.Height;

            // While dragging, the point is not clamped, so the panel can follow the mouse beyond
            // the chart edge.
            if (_dragging) {
                Point np = Control.MousePosition;
                p.Offset(np.X - _dragStartPoint.X, np.Y - _dragStartPoint.Y);
                return p;
            }

            // The clamp uses 0, not the chart's left or top edge, as the lower bound.
            if (p.X < 0) p.X = 0;
            if (p.X > chart_rect.Right - size.Width) p.X = chart_rect.Right - size.Width;
            if (p.Y < 0) p.Y = 0;
            if (p.Y > chart_rect.Bottom - size.Height) p.Y = chart_rect.Bottom - size.Height;

            return p;
        }

        public void StartDrag(Point drag_start_pos) {
            _dragging = true;
            _dragStartPoint = drag_start_pos;
        }
        public void EndDrag(BRect chart_rect, Point drag_end_pos, Size size) {
            _dragging = false;
            Point np = Control.MousePosition;
            _posOffset.X += np.X - _dragStartPoint.X;
            _posOffset.Y += np.Y - _dragStartPoint.Y;

            // `_dragging` is already false here, so this point is clamped into the chart.
            BRect figure_rect = new BRect(GetDrawPoint(chart_rect, size), size);

            SizeComp[] comps = new SizeComp[4];
            comps[0].Set(RectCorner.TopLeft, chart_rect, figure_rect);
            comps[1].Set(RectCorner.TopRight, chart_rect, figure_rect);
            comps[2].Set(RectCorner.BottomLeft, chart_rect, figure_rect);
            comps[3].Set(RectCorner.BottomRight, chart_rect, figure_rect);

            int min_index = -1;
            int min_value = int.MaxValue;

            for (int i = 0; i < comps.Length; ++i) {
                // Manhattan distance. On a tie the earlier corner wins, in the order TL, TR, BL,
                // BR.
                int value = System.Math.Abs(comps[i].offset.X) + System.Math.Abs(comps[i].offset.Y);
                if (min_value > value) {
                    min_value = value;
                    min_index = i;
                }
            }

            // Re-anchoring keeps the panel in place while the offset is now measured from the
            // nearest corner.
            _posCorner = comps[min_index].corner;
            _posOffset = comps[min_index].offset;
        }
    }
}
