/*
 * Draws a grid of per-stock gradient chart bitmaps from a GradientChartSession's document, and
 * handles the view's right-click menu and key input. OnPaint first lets PaintIncompleteCases draw
 * the loading state. It then draws the date-range header and walks the document items, placing
 * each one with UpdateLocationForItem; HitTest replays that same walk to map a click back to an
 * item. Resizing only invalidates the container, so the layout is recomputed from the current
 * client width on every paint. The two nested commands edit the stock sets, saving them to the
 * plugin preferences, and start a reload of the document.
 */
using System;

using System.Drawing;
using System.Windows.Forms;
using System.Runtime;
using System.Threading;

using Poderosa;
using Poderosa.Commands;
using Poderosa.Forms;
using Poderosa.Sessions;

using Velnonex.Environment;
using Velnonex.Forms;
using Velnonex.Drawing;
using Velnonex.Data;
using Velnonex.Chart;
using Velnonex.Values;
using static Velnonex.Values.Quote;

namespace Velnonex.GradientChart {
    internal class GradientChartViewContent : VelnonexViewContent {

        /// <summary>
        /// Gap in pixels around and between chart tiles; the header row sits at y = margin and the
        /// first tile at margin + 24.
        /// </summary>
        private const int margin = 10;
        /// <summary>
        /// Height reserved above each chart bitmap for the code and name text; HitTest adds it to
        /// the bitmap height, and PaintHeader also uses it as the gap after the date range text.
        /// </summary>
        private const int _stockLabelHeight = 16;
        private GradientChartSession _session;

        public GradientChartViewContent(GradientChartSession sess) {
            _session = sess;
        }

        public override Poderosa.Sessions.IPoderosaDocument IPoderosaDocument {
            get { return _session.IPoderosaDocument; }
        }

        /// <summary>
        /// Keeps the parent as the drawing surface, paints it black and invalidates it so the first
        /// paint uses the current size.
        /// </summary>
        public override void Attach(VelnonexDefaultControl parent) {
            _container = parent;
            parent.BackColor = Color.Black;
            ManualResize();
        }

        /// <summary>
        /// After this _container is null, which InternalMouseUp checks before showing a menu.
        /// </summary>
        public override void Detach() {
            _container = null;
        }

        public override void NotifySplitMarkStateChanged() {
        }



        //リサイズ時に呼ばれる
        public override void OnResize() {
            base.OnResize();
            ManualResize();
        }

        //リサイズ操作(Monitorから渡された)情報を元にすべてのアイテムの表示位置を再計算する
        public override void ManualResize() {
            // No positions are stored: invalidating the whole client area is enough, because
            // OnPaint and HitTest both recompute the layout from ClientSize each time.
            _container.Invalidate();
        }

        public override void OnMouseUp(MouseEventArgs args) {
            base.OnMouseUp(args);
            InternalMouseUp(args, args.Location);
        }

        /// <summary>
        /// Context-menu command that opens CurrencySetEditor on the document's stock list and
        /// reference tags and, on OK, saves and applies the new selection.
        /// </summary>
        private class EditStockCommand : IPoderosaCommand {
            private GradientChartSession _session;
            public EditStockCommand(GradientChartSession session) {
                _session = session;
            }
            public CommandResult InternalExecute(ICommandTarget target, params IAdaptable[] args) {
                GradientChartDocument doc = _session.Document;
                CurrencySetEditor e = new CurrencySetEditor(doc.GetStockList(), doc.GetReferenceStockTags());
                if (e.ShowDialog() == DialogResult.OK) {
                    GradientChartPreference pref = GradientChartPlugin.Instance.Preferences;
                    // Selected stocks become a comma-joined list of codes; reference tags become
                    // code,color pairs that are also joined by commas, so for two tags the string
                    // alternates code, color, code, color.
                    String conv = Brarevan.StringUtil.ConcatObject(e.SelectedStocks, s => s.Profile.Code, ',');
                    String convEx = Brarevan.StringUtil.ConcatObject(e.ReferenceStockTags, t => t._stock.Profile.Code + "," + DrawingUtil.ColorToString(t._color), ',');
                    // Daily and hourly sessions keep separate preference entries, chosen by the
                    // session's quote unit.
                    if (_session.QuoteUnit == QuoteUnit.Daily) {
                        pref.FXDailyList = conv;
                        pref.FXDailyReferenceList = convEx;
                    }
                    else {
                        pref.FXHourlyList = conv;
                        pref.FXHourlyReferenceList = convEx;
                    }
                    // The new sets are applied to the live session only after the preferences are
                    // written.
                    _session.SetCurrentStocks(e.SelectedStocks, e.ReferenceStockTags);
                }
                // The editor is disposed whether it was confirmed or cancelled, and the command
                // reports success in both cases.
                e.Dispose();
                return CommandResult.Succeeded;
            }

        public bool CanExecute(ICommandTarget target) {
            return true;
        }

        public IAdaptable GetAdapter(Type adapter) {
            return BUtil.DefaultGetAdapter(this, adapter);
        }
        }

        /// <summary>
        /// Context-menu command that starts a reload of the session's document through
        /// SubscriberReloading; it returns as soon as StartReload returns.
        /// </summary>
        private class ReloadCommand : IPoderosaCommand {
            private GradientChartSession _session;
            public ReloadCommand(GradientChartSession session) {
                _session = session;
            }
            public CommandResult InternalExecute(ICommandTarget target, params IAdaptable[] args) {
                GradientChartDocument doc = _session.Document;
                SubscriberReloading reloading = new SubscriberReloading(doc);
                reloading.StartReload();
                return CommandResult.Succeeded;
            }

            public bool CanExecute(ICommandTarget target) {
                return true;
            }

            public IAdaptable GetAdapter(Type adapter) {
                return BUtil.DefaultGetAdapter(this, adapter);
            }
        }

        private void InternalMouseUp(MouseEventArgs args, Point location) {
            //右クリックメニュー
            if (args.Button == MouseButtons.Right && _container != null) {
                // A miss (null item) still shows the menu, but the chart submenu is then disabled
                // and titled without a stock name.
                GradientChartDocumentItem item = HitTest(location);
                Stock stock = item == null ? null : item.Stock;

                string mtitle = "&Open the chart";
                if (stock != null)
                    mtitle = String.Format("{0} - {1}", mtitle, stock.Profile.Name);
                VelnonexMenuFolder menu_parent = new VelnonexMenuFolder(mtitle, ChartMenuGroups.ChartSchemaMenuGroup.GroupArrayInNewTab(stock));
                // The delegate captures stock, so the enabled state follows whether this click hit
                // an item.
                menu_parent.SetEnabled(delegate { return stock != null; });
                VelnonexMenuItemImpl mi_editstock = new VelnonexMenuItemImpl(new EditStockCommand(_session), "Properties...");
                VelnonexMenuItemImpl mi_reload = new VelnonexMenuItemImpl(new ReloadCommand(_session), "Reload");

                // Two groups: the chart-opening folder, then Properties and Reload, which act on
                // the whole session rather than on the clicked stock.
                IPoderosaMenuGroup[] menugroups = new IPoderosaMenuGroup[] { new PoderosaMenuGroupImpl(menu_parent), new PoderosaMenuGroupImpl(mi_editstock, mi_reload) };

                IPoderosaForm form = _container.FindForm() as IPoderosaForm;
                // The click location is in container coordinates, so it is converted to screen
                // coordinates for the menu.
                form.ShowContextMenu(menugroups, this, _container.PointToScreen(location), ContextMenuFlags.None);
            }
        }


        public override void OnPaint(PaintEventArgs args) {
            // Until the document is Available, only the status display is drawn.
            if (PaintIncompleteCases(args))
                return;

            PaintHeader(args);
            // Tiles start below the 24-pixel header row.
            int y = margin + 24;
            int x = margin;
            GradientChartDocument doc;
            // The document object is used as the monitor, so code that locks the same document
            // waits while Items is enumerated here; the finally block releases it even if drawing
            // throws.
            Monitor.Enter(doc = _session.Document);
            try {
                foreach (GradientChartDocumentItem item in _session.Document.Items) {
                    // Items without a ChartImage are not drawn, and UpdateLocationForItem leaves x
                    // and y unchanged for them, so they take no space.
                    if (item.ChartImage != null)
                        DrawItem(args, item, x, y);

                    UpdateLocationForItem(item, ref x, ref y);
                }
            }
            finally {
                Monitor.Exit(doc);
            }
        }

        //座標->表示項目の変換
        private GradientChartDocumentItem HitTest(Point location) {

            // Starts at the same point as OnPaint and advances with the same UpdateLocationForItem
            // calls, so the rectangles tested here match where the tiles were drawn.
            int y = margin + 24;
            int x = margin;

            foreach (GradientChartDocumentItem item in _session.Document.Items) {
                // Each tile's clickable area covers the label strip plus the bitmap; the first
                // rectangle that contains the point wins.
                if (item.ChartImage != null && new Rectangle(x, y, item.ChartImage.Bitmap.Width, item.ChartImage.Bitmap.Height + _stockLabelHeight).Contains(location))
                    return item;

                UpdateLocationForItem(item, ref x, ref y);
            }
            return null;
        }

        //次の表示位置
        private void UpdateLocationForItem(GradientChartDocumentItem item, ref int x, ref int y) {
            if (item.ChartImage == null)
                return;

            // Advances x past this tile, then wraps when a tile of this same width would not fit
            // before the right edge. Example with 200-pixel bitmaps and a 650-pixel client width:
            // x goes 10, 220, 430, 640; at 640 the check 640 + 200 >= 650 holds, so y moves down
            // by height + 16 + 10 and x returns to 10.
            x += item.ChartImage.Bitmap.Width + margin;
            if (x + item.ChartImage.Bitmap.Width >= _container.ClientSize.Width) {
                y += item.ChartImage.Bitmap.Height + _stockLabelHeight + margin;
                x = margin;
            }
        }

        private void DrawItem(PaintEventArgs args, GradientChartDocumentItem item, int x, int y) {
            // The clip test for the text uses a fixed label area 120 pixels wide and one label
            // height tall.
            Rectangle label_rect = new Rectangle(x, y, 120, _stockLabelHeight); //銘柄名の領域

            Graphics g = args.Graphics;
            Rectangle clip = args.ClipRectangle;
            if (clip.IntersectsWith(label_rect)) {
                // The code is measured so the name can start 4 pixels after it: the code is drawn
                // in gold, the name in white.
                SizeF code_size = g.MeasureString(item.Stock.Profile.Code, item.ChartImage.LabelFont);
                g.DrawString(item.Stock.Profile.Code, item.ChartImage.LabelFont, Brushes.Gold, x, y);
                g.DrawString(item.Stock.Profile.Name, item.ChartImage.LabelFont, Brushes.White, x + (int)code_size.Width + 4, y);
            }

            // The bitmap sits directly below the label strip, and each part is drawn only where
            // the invalidated region touches it.
            Rectangle chart_rect = new Rectangle(new Point(x, y + _stockLabelHeight), item.ChartImage.Bitmap.Size); //チャートの領域
            if (args.ClipRectangle.IntersectsWith(chart_rect)) {
                g.DrawImage(item.ChartImage.Bitmap, chart_rect.Location);
            }
        }

        /// <summary>
        /// Returns true when the document is not Available, so OnPaint draws nothing more; while
        /// Loading it shows the status message and a waiting mark in the middle.
        /// </summary>
        private bool PaintIncompleteCases(PaintEventArgs args) {
            Graphics g = args.Graphics;
            switch (_session.Document.DocumentStatus) {
                case VelnonexDocumentStatus.Available:
                    return false;
                case VelnonexDocumentStatus.Loading:
                    g.DrawString(_session.Document.DocumentStatusMessage, _container.Font, Brushes.White, 8, 8);
                    // The waiting mark's box is a square of its diameter centred on the client
                    // area, so repaints outside it skip the high-quality drawing.
                    int whole_diameter = _waitingMark.Radius * 2;
                    Rectangle waiting_rect = DrawingUtil.CenterPointToRect(DrawingUtil.RectCenterPoint(_container.ClientRectangle), whole_diameter, whole_diameter); //描画領域の中心をターゲットにする
                    if (args.ClipRectangle.IntersectsWith(waiting_rect)) {
                        using (HighQualityDrawingSupport q = new HighQualityDrawingSupport(g)) {
                            // Draw receives the client centre point and the root timer's current
                            // tick, inside a HighQualityDrawingSupport scope that is disposed
                            // right after.
                            _waitingMark.Draw(g, DrawingUtil.RectCenterPoint(_container.ClientRectangle), VelnonexPlugin.Instance.SansaPlatform.getRootTimer().getTick());
                        }
                    }
                    return true;
                // Any status other than Available or Loading draws nothing and still stops
                // OnPaint.
                default:
                    return true;
            }
        }

        private void PaintHeader(PaintEventArgs args) {
            int y = margin;
            int x = margin;
            // The header strip runs from margin to margin + 24 vertically and spans the container
            // width; paints that miss it skip all header work.
            if (!args.ClipRectangle.IntersectsWith(new Rectangle(x, y, _container.Width, 24)))
                return;

            Graphics g = args.Graphics;
            // The display range comes from the first item's chart image only; if that item has
            // none, no header is drawn.
            GradientChartDocumentItem firstItem = _session.Document.GetItemAt(0);
            if (firstItem.ChartImage == null)
                return;
            int start_time, end_time;
            firstItem.ChartImage.GetDateTimeRange(out start_time, out end_time);
            // Hourly sessions show each end as a date plus hour through FormatHourlyLabel, and
            // daily sessions show a date built from the raw value via BDate.
            String display_range = String.Format("表示期間\u3000{0}～{1}",
                _session.QuoteUnit == QuoteUnit.Hourly ? FormatHourlyLabel(firstItem, start_time) : BDate.FormatYYYYMMDD(new BDate(start_time)),
                _session.QuoteUnit == QuoteUnit.Hourly ? FormatHourlyLabel(firstItem, end_time) : BDate.FormatYYYYMMDD(new BDate(end_time))
            );
            SizeF size_backcol = g.MeasureString(display_range, _container.Font);
            g.DrawString(display_range, _container.Font, Brushes.White, x, y);
            // The next text starts after the measured range text plus a 16-pixel gap.
            x += (int)size_backcol.Width + _stockLabelHeight;

            // The comparison caption is drawn once, before the first reference function, so with
            // no functions nothing follows the range.
            bool first = true;
            foreach (RelativeStockFunction fx in _session.Document.RelativeStockFunctions) {
                if (first) {
                    size_backcol = g.MeasureString("比較対象通貨", _container.Font);
                    g.DrawString("比較対象通貨", _container.Font, Brushes.White, x, y);
                    x += (int)size_backcol.Width + 8;
                    first = false;
                }
                String fxlabel = String.Format("－ : {0}", fx.Stock.Profile.Name);
                size_backcol = g.MeasureString(fxlabel, _container.Font);
                // Each reference label is drawn in its function's pen colour; the brush is created
                // and disposed per label.
                SolidBrush brush = new SolidBrush(fx.PenStyle.color);
                g.DrawString(fxlabel, _container.Font, brush, x, y);
                brush.Dispose();
                x += (int)size_backcol.Width + 8;
            }
        }

        private string FormatHourlyLabel(GradientChartDocumentItem item, int raw_time) {
            // The raw value carries a date index and an hour. The index is turned into a calendar
            // date through the item's chart document QuoteDateMap, giving the date text, a space,
            // the hour and :00.
            BTime time = new BTime(raw_time);
            BDate date = item.ChartDocument.QuoteDateMap.DateAt(time.DateIndex);
            return (BDate.FormatYYYYMMDD(date) + " " + time.Hour + ":00");
        }

        public void ReloadPreference() {
        }


        public override void OnKeyDown(KeyEventArgs args) {
            base.OnKeyDown(args);
            // Keys are ignored until the document is Available.
            if (_session.Document.DocumentStatus != VelnonexDocumentStatus.Available)
                return;

            Keys key = args.KeyCode;
            if (key == Keys.Up || key == Keys.Down) {
                // Up and Down switch tabs only when the chart preference selects SwitchTab; the
                // flag passed is true for Down and false for Up.
                if (VelnonexRoot.FixedPreferences.Chart.UpDownKeyAction == UpDownKeyAction.SwitchTab) {
                    SwitchTab(_session, key == Keys.Down);
                }
            }
        }
    }
}
