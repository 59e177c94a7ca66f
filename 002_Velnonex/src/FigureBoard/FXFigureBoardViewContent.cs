/*
 * Shows a board of currency pairs laid out as tables of rows, each row holding labels for the
 * name, bid, ask, change from the last close, long and short swap, and swap roll dates. CreateUI
 * builds one row per stock, and Attach and Detach put the row and header controls on the container
 * or take them off. InitUI binds each row to its intraday trade, and DataUpdate then refreshes the
 * prices that changed through animated labels. Layout splits the rows into as many tables as the
 * container height requires and puts a header row above each one, and OnPaint draws the frame and
 * dividers around them. Column widths depend on the caption-style preference and on whether the
 * roll-date column is shown, and a right click opens a menu to chart the clicked pair or edit the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Poderosa.Commands;
using System.Windows.Forms;
using Velnonex.Data;
using Velnonex.Forms;
using Velnonex.Chart;
using Poderosa.Forms;
using Velnonex.Environment;
using System.Drawing.Drawing2D;
using Velnonex.Values;
using Velnonex.Drawing;

namespace Velnonex.FigureBoard {
    /// <summary>
    /// _container is held only between Attach and Detach; methods that touch controls either check
    /// it for null or expect to run while attached.
    /// </summary>
    internal class FXFigureBoardViewContent : VelnonexViewContent {
        /// <summary>
        /// Column widths in pixels; CONTROL_MARGIN is the gap added after each control when x
        /// positions are advanced.
        /// </summary>
        private const int NAME_WIDTH = 196;
        private const int ASKBID_WIDTH = 52;
        private const int DIFF_WIDTH = 68;
        private const int SWAP_WIDTH = 64;
        private const int SWAPROLL_WIDTH = 96;
        private const int CONTROL_MARGIN = 4;

        /// <summary>
        /// One row of labels; header rows have no stock or trade and show column titles instead of
        /// values.
        /// </summary>
        private class CurrencyUI {
            public bool header;
            public Stock stock;
            /// <summary>
            /// Set by InitUI; DataUpdate reads it for every row, so rows must be bound by InitUI
            /// before they are updated.
            /// </summary>
            public LightIntraDayTrade lightIntraDayTrade;
            public Label name;
            public AnimationLabel bid;
            public AnimationLabel ask;
            public AnimationLabel diff;
            public Label longSwap;
            public Label shortSwap;
            public Label rollDate;
        }

        //General Defitions
        private FXFigureBoardSession _session;
        private List<CurrencyUI> _currencyUIs;
        /// <summary>
        /// Always five rows, made in the constructor, one per table column.
        /// </summary>
        private List<CurrencyUI> _headerUIs;
        /// <summary>
        /// _frameRect and _tableCount are computed by Layout and read by OnPaint.
        /// </summary>
        private Rectangle _frameRect;
        private int _tableCount;
        /// <summary>
        /// Set by SetInitUIRequired so that the next DataUpdate rebinds the rows with InitUI before
        /// refreshing them.
        /// </summary>
        private bool _initUIRequired;
        private const int margin = 10;

        public FXFigureBoardViewContent(FXFigureBoardSession sess) {
            _session = sess;
            _currencyUIs = new List<CurrencyUI>();
            _headerUIs = new List<CurrencyUI>();
            // Five header rows, so at most five tables can be shown (see Layout).
            for (int i = 0; i < 5; i++) {
                _headerUIs.Add(CreateCurrencyUI(null, -1, true));
            }
            
        }

        public override Poderosa.Sessions.IPoderosaDocument IPoderosaDocument {
            get {
                return _session.IPoderosaDocument;
            }
        }

        /// <summary>
        /// Replaces the rows with one per stock, in list order, and takes the old rows' controls
        /// off the container first so none are left behind. When detached, only the list changes
        /// and Attach adds the controls later. New rows stay unbound until InitUI runs.
        /// </summary>
        public void CreateUI(List<Stock> stocks) {
            if (_container != null) {
                _container.SuspendLayout();
                foreach (CurrencyUI ui in _currencyUIs)
                    RemoveControls(ui);
            }

            _currencyUIs.Clear();
            foreach (Stock s in stocks)
                _currencyUIs.Add(CreateCurrencyUI(s, _currencyUIs.Count, false));

            if (_container != null) {
                foreach (CurrencyUI ui in _currencyUIs)
                    AddControls(ui);
                _container.ResumeLayout();
                ManualResize();
            }
        }


        /// <summary>
        /// Takes the container and adds every row and header control, then lays them out while
        /// layout is suspended.
        /// </summary>
        public override void Attach(VelnonexDefaultControl parent) {
            _container = parent;
            _container.BackColor = Color.Black;
            _container.SuspendLayout();

            foreach (CurrencyUI ui in _currencyUIs)
                AddControls(ui);
            foreach (CurrencyUI ui in _headerUIs)
                AddControls(ui);

            ManualResize();

            _container.ResumeLayout();
        }
        /// <summary>
        /// Clears _container after removing all controls, so CreateUI, ReloadPreference and
        /// DataUpdate skip control work until the next Attach.
        /// </summary>
        public override void Detach() {
            _container.SuspendLayout();
            foreach (CurrencyUI ui in _currencyUIs)
                RemoveControls(ui);
            foreach (CurrencyUI ui in _headerUIs)
                RemoveControls(ui);
            _container.ResumeLayout();
            _container = null;
        }
        public override void NotifySplitMarkStateChanged() {
        }
        public override void OnResize() {
            base.OnResize();
            ManualResize();
        }

        /// <summary>
        /// Needs an attached container, because Layout reads its client size.
        /// </summary>
        public override void ManualResize() {
            Layout();
            _container.Invalidate();
        }

        public override void Dispose() {
        }

        public void SetInitUIRequired() {
            _initUIRequired = true;
        }

        /// <summary>
        /// Reapplies colours, fonts, widths and caption style to every row; when attached, Layout
        /// then recomputes the positions that ApplyPreferenceUI set.
        /// </summary>
        public void ReloadPreference() {
            if (_container != null)
                _container.SuspendLayout();
            CurrentPriceInfoGraphicsSettings setting = VelnonexRoot.FixedPreferences.Chart.CurrentPriceInfoGraphicsSettings;
            foreach (CurrencyUI ui in _currencyUIs) {
                ApplyPreferenceUI(ui, setting);
            }
            foreach (CurrencyUI ui in _headerUIs) {
                ApplyPreferenceUI(ui, setting);
            }
            if (_container != null) {
                Layout();
                _container.ResumeLayout();
            }
        }
        /// <summary>
        /// Binds row i to the trade looked up for the i-th document item, so _currencyUIs must
        /// match Document.Items in count and order. Prices use the Stable effect so the first
        /// values appear without animation; an empty ask or bid leaves its label unchanged.
        /// </summary>
        public void InitUI() {
            int index = 0;
            CurrentPriceInfoGraphicsSettings setting = VelnonexRoot.FixedPreferences.Chart.CurrentPriceInfoGraphicsSettings;
            foreach (Stock stock in _session.Document.Items) {
                CurrencyUI ui = _currencyUIs[index];
                LightIntraDayTrade trade = VelnonexRoot.LightIntraDayTradeProvider.Lookup(stock);
                                
                ui.lightIntraDayTrade = trade;

                CurrentPriceInfo info = trade.CurrentPriceInfo;

                if (info.AskPrice.IsEmpty == false)
                    ui.ask.SetTextWithAnimation(info.AskPrice.CurrentString, AnimationLabel.Effect.Stable);

                if (info.BidPrice.IsEmpty == false) {
                    ui.bid.SetTextWithAnimation(info.BidPrice.CurrentString, AnimationLabel.Effect.Stable);
                    // The change is bid minus last close in integer price units; for example, bid
                    // 10125 and close 10150 give -25, shown by FormatDiff as "-" plus the
                    // formatted 25, in the minus colour.
                    ui.diff.SetTextWithAnimation(FormatDiff(stock, info.BidPrice.Value - info.LastClose.Value), AnimationLabel.Effect.Stable);
                    ui.diff.ForeColor = info.BidPrice.Value - info.LastClose.Value >= 0 ? setting.plusColor.col : setting.minusColor.col;
                }

                index++;
            }
            _initUIRequired = false;
        }
        /// <summary>
        /// Refreshes every row from its trade's current price info. A label is set again only when
        /// its text differs, so an unchanged price does not restart its animation, and the
        /// direction of the animation comes from the price's Move. Any exception is reported here
        /// rather than passed to the caller.
        /// </summary>
        public void DataUpdate() {
            try {
                

                if (_initUIRequired)
                    InitUI();

                CurrentPriceInfoGraphicsSettings setting = VelnonexRoot.FixedPreferences.Chart.CurrentPriceInfoGraphicsSettings;

                foreach (CurrencyUI ui in _currencyUIs) {
                    CurrentPriceInfo info = ui.lightIntraDayTrade.CurrentPriceInfo;

                    bool changed = false;

                    if (info.AskPrice.IsEmpty == false && ui.ask.CurrentText != info.AskPrice.CurrentString) {
                        ui.ask.SetTextWithAnimation(info.AskPrice.CurrentString, ToAnimationLabelEffect(info.AskPrice.Move));
                        changed = true;
                    }

                    if (info.BidPrice.IsEmpty == false && ui.bid.CurrentText!= info.BidPrice.CurrentString) {
                        ui.bid.SetTextWithAnimation(info.BidPrice.CurrentString, ToAnimationLabelEffect(info.BidPrice.Move));
                        ui.diff.SetTextWithAnimation(FormatDiff(ui.lightIntraDayTrade.Stock, info.BidPrice.Value - info.LastClose.Value), ToAnimationLabelEffect(info.BidPrice.Move));
                        ui.diff.ForeColor = info.BidPrice.Value - info.LastClose.Value >= 0 ? setting.plusColor.col : setting.minusColor.col;
                        changed = true;
                    }

                    // Swap and roll-date labels are refreshed only when a price changed, or on a
                    // pass where the long swap label is still empty.
                    if (changed || ui.longSwap.Text.Length == 0) {
                        ui.longSwap.Text = info.LongSwap.CurrentString;
                        ui.shortSwap.Text = info.ShortSwap.CurrentString;
                        ui.rollDate.Text = String.Format("{0}-{1}", BDate.FormatMD(info.RollStartDate.Value), BDate.FormatMD(info.RollEndDate.Value));
                    }
                }

                // Invalidate(true) repaints the child labels as well as the container.
                if (_container != null)
                    _container.Invalidate(true);
            }
            catch (Exception ex) {
                Poderosa.RuntimeUtil.ReportException(ex);
            }
        }

        /// <summary>
        /// Maps a rising price to Up, a falling one to Down, and anything else to Stable.
        /// </summary>
        private static AnimationLabel.Effect ToAnimationLabelEffect(RealtimeInfoStringBase.MoveT move) {
            if (move == RealtimeInfoStringBase.MoveT.Increasing)
                return AnimationLabel.Effect.Up;
            else if (move == RealtimeInfoStringBase.MoveT.Decreasing)
                return AnimationLabel.Effect.Down;
            else
                return AnimationLabel.Effect.Stable;
        }

        /// <summary>
        /// Writes the sign itself and formats only the magnitude, so FormatPrice receives the
        /// absolute value; zero comes out with "+".
        /// </summary>
        private static string FormatDiff(Stock stock, int value) {
            if (value < 0)
                return "-" + stock.Profile.FormatPrice(-value);
            else
                return "+" + stock.Profile.FormatPrice(value);
        }

        #region Rendering
        
        public override void OnPaint(PaintEventArgs args) {
            int tableWidth = GetTableWidth();

            if (_session.Document.DocumentStatus == VelnonexDocumentStatus.Complete) {
                Graphics g = args.Graphics;
                Pen frame = new Pen(Color.WhiteSmoke, 2);
                Pen line = new Pen(frame.Color, 1);
                                
                line.DashStyle = DashStyle.Dash;

                g.SmoothingMode = SmoothingMode.HighQuality;
                if (_frameRect.IsEmpty == false) {
                    RoundRectUtil.Draw(g, frame, _frameRect, 5);
                    g.DrawLine(line, _frameRect.Left + 4, _frameRect.Top + 34, _frameRect.Right - 4, _frameRect.Top + 34);
                    for (int i = 1; i < _tableCount; i++)
                        g.DrawLine(line, _frameRect.Left + tableWidth * i, _frameRect.Top + 4, _frameRect.Left + tableWidth * i, _frameRect.Bottom - 4);
                }

                line.Dispose();
                frame.Dispose();
            }
        }

        #endregion
        public override void OnMouseUp(MouseEventArgs args) {
            base.OnMouseUp(args);
            InternalMouseUp(args, args.Location);
        }

        /// <summary>
        /// Shared by the container's own mouse-up and by the labels' handlers, which pass a point
        /// already converted to container coordinates. Only a right click opens the menu: a chart
        /// folder that is enabled, and carries the stock's name, only when a data row is under the
        /// point, plus an item that edits the stock list.
        /// </summary>
        private void InternalMouseUp(MouseEventArgs args, Point location) {
            if (args.Button == MouseButtons.Right && _container != null) {
                CurrencyUI ui = HitTest(location);
                // Header rows carry no stock, so the chart folder stays disabled for them as well
                // as for empty space.
                Stock stock = ui == null || ui.header ? null : ui.stock;

                string caption = "チャートを開く(&C)";
                if (stock != null)
                    caption = caption + " - " + stock.Profile.Name;

                VelnonexMenuFolder folder = new VelnonexMenuFolder(caption, ChartMenuGroups.ChartSchemaMenuGroup.GroupArrayInNewTab(stock));
                folder.SetEnabled(new CanExecuteDelegate(delegate(ICommandTarget target) {
                    return stock != null;
                }));

                VelnonexMenuItemImpl editor = new VelnonexMenuItemImpl(new EditStockCommand(_session), "表示項目の設定(&E)...");

                IPoderosaMenuGroup[] groups = new IPoderosaMenuGroup[2];
                groups[0] = new PoderosaMenuGroupImpl(folder);
                groups[1] = new PoderosaMenuGroupImpl(editor);

                IPoderosaForm form = _container.FindForm() as IPoderosaForm;
                form.ShowContextMenu(groups, this, _container.PointToScreen(location), ContextMenuFlags.None);
            }
        }

        /// <summary>
        /// Fills each table top to bottom, then moves on to the next table to the right.
        /// </summary>
        private void Layout() {
            int tableWidth = GetTableWidth();

            // Rows per table are the client height minus 8, divided into 32-pixel rows, less one
            // for the header, with a minimum of 1; for example, a height of 400 gives 392/32 = 12,
            // so 11 rows.
            int maxRow = Math.Max(1, (_container.ClientSize.Height - 8) / 32 - 1);
            // Rounds the number of tables up: 25 rows at 11 per table give 24/11 + 1 = 3, and no
            // rows at all still give 1, because -1/11 is 0 in integer division.
            _tableCount = (_currencyUIs.Count - 1) / maxRow + 1;
            // The frame starts at (4,4) and spans all tables and maxRow rows plus the header row;
            // with 11 rows, its height is 32 * 12 = 384.
            _frameRect = new Rectangle(margin - 6, margin - 6, tableWidth * _tableCount, 32 * (maxRow + 1));

            int index = 0;
            foreach (CurrencyUI ui in _currencyUIs) {
                // When only one row fits, every row goes to column 0 and stacks downward, instead
                // of getting a table of its own.
                int column = maxRow <= 1 ? 0 : index / maxRow;
                int row = maxRow <= 1 ? index : index % maxRow;
                // Rows start one 32-pixel step below the header; rows whose column has no header
                // row (column 5 and beyond) are laid out hidden.
                LayoutUI(ui, 8 + column * tableWidth, 8 + (row + 1) * 32, column < _headerUIs.Count);
                index++;
            }


            index = 0;
            foreach (CurrencyUI ui in _headerUIs) {
                // Header i sits at the top of table i and is shown only if that table exists.
                LayoutUI(ui, 8 + index * tableWidth, 8, index < _tableCount);
                index++;
            }
        }

        /// <summary>
        /// Returns the first data row whose area, from the name label's top-left to the roll-date
        /// label's bottom-right, contains the point, or null; header rows are never returned.
        /// </summary>
        private CurrencyUI HitTest(Point point) {
            foreach (CurrencyUI ui in _currencyUIs) {
                if (BoundOfUI(ui).Contains(point)) {
                    return ui;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a row's labels left to right, with x advancing by each width plus CONTROL_MARGIN.
        /// The name label starts with width 0 because ApplyPreferenceUI sizes it, and applies fonts
        /// and colours, before the row is returned. Every row starts at (8,8) until Layout moves
        /// it.
        /// </summary>
        private CurrencyUI CreateCurrencyUI(Stock stock, int index, bool header) {
            CurrencyUI ui = new CurrencyUI();
            int x = 8;
            int y = 8;
            int height = 24;
            bool odd = !header && (index & 1) == 1;

            CurrentPriceInfoGraphicsSettings setting = VelnonexRoot.FixedPreferences.Chart.CurrentPriceInfoGraphicsSettings;

            ui.header = header;
            ui.stock = header ? null : stock;
            ui.name = CreateStableLabel("", ref x, y, 0, height, odd);
            ui.bid = CreateAnimationLabel(header ? "Bid" : "", ref x, y, ASKBID_WIDTH, height, odd);
            ui.ask = CreateAnimationLabel(header ? "Ask" : "", ref x, y, ASKBID_WIDTH, height, odd);
            ui.diff = CreateAnimationLabel(header ? "前日比" : "", ref x, y, DIFF_WIDTH, height, odd);
            ui.diff.TextAlignment = ContentAlignment.MiddleRight;
            ui.longSwap = CreateStableLabel(header ? "買Swap" : "", ref x, y, SWAP_WIDTH, height, odd);
            ui.shortSwap = CreateStableLabel(header ? "売Swap" : "", ref x, y, SWAP_WIDTH, height, odd);
            ui.rollDate = CreateStableLabel(header ? "Swapロール" : "", ref x, y, SWAPROLL_WIDTH, height, odd);

            ApplyPreferenceUI(ui, setting);
            return ui;
        }

        /// <summary>
        /// The mouse-up handler converts the label-local point through screen coordinates into the
        /// container's, so a right click on a label opens the same menu as one on the background.
        /// </summary>
        private Label CreateStableLabel(string text, ref int x, int y, int width, int height, bool odd) {
            Label label = FormUtil.CreateLabel(text);

            label.MouseUp += delegate(object sender, MouseEventArgs args) {
                InternalMouseUp(args, _container.PointToClient((sender as Control).PointToScreen(args.Location)));
            };
            
            label.ImageAlign = ContentAlignment.MiddleLeft;
            label.TextAlign = ContentAlignment.MiddleLeft;
            SetControlProps(label, ref x, y, width, height, odd);
            return label;
        }

        private AnimationLabel CreateAnimationLabel(string text, ref int x, int y, int width, int height, bool odd) {
            AnimationLabel label = new AnimationLabel();
            
            SetControlProps(label, ref x, y, width, height, odd);
            label.Enabled = false;
            label.SetTextWithAnimation(text,AnimationLabel.Effect.Stable);
            return label;
        }

        private void SetControlProps(Control c, ref int x, int y, int width, int height, bool odd) {
            c.BackColor = Color.Black;
            c.ForeColor = Color.White;
            c.Location = new Point(x, y);
            c.Size = new Size(width, height);
            x += width + CONTROL_MARGIN;
        }

        private void AddControls(CurrencyUI ui) {
            _container.Controls.AddRange(new Control[] { ui.name,ui.ask,ui.bid,ui.diff,ui.longSwap,ui.shortSwap,ui.rollDate });
        }
        private void RemoveControls(CurrencyUI ui) {
            _container.Controls.Remove(ui.name);
            _container.Controls.Remove(ui.ask);
            _container.Controls.Remove(ui.bid);
            _container.Controls.Remove(ui.diff);
            _container.Controls.Remove(ui.longSwap);
            _container.Controls.Remove(ui.shortSwap);
            _container.Controls.Remove(ui.rollDate);
        }

        /// <summary>
        /// Places the labels in the order name, bid, ask, diff, long swap, short swap, roll date,
        /// with a 4-pixel gap, replacing the positions ApplyPreferenceUI set, then applies
        /// visibility.
        /// </summary>
        private void LayoutUI(CurrencyUI ui, int x, int y, bool visible) {
            ui.name.Location = new Point(x, y);
            x += ui.name.Width + 4;
            ui.bid.Location = new Point(x, y);
            x += ui.bid.Width + 4;
            ui.ask.Location = new Point(x, y);
            x += ui.ask.Width + 4;
            ui.diff.Location = new Point(x, y);
            x += ui.diff.Width + 4;
            ui.longSwap.Location = new Point(x, y);
            x += ui.longSwap.Width + 4;
            ui.shortSwap.Location = new Point(x, y);
            x += ui.shortSwap.Width + 4;
            ui.rollDate.Location = new Point(x, y);
            x += ui.rollDate.Width + 4;
            SetVisibleUI(ui, visible);
            
        }

        private Rectangle BoundOfUI(CurrencyUI ui) {
            Point p1 = ui.name.Location;
            Point p2 = new Point(ui.rollDate.Right, ui.rollDate.Bottom);
            return new Rectangle(p1, new Size(p2.X - p1.X, p2.Y - p1.Y));
        }

        /// <summary>
        /// The roll date is shown only when the row is visible and the preference enables it.
        /// </summary>
        private void SetVisibleUI(CurrencyUI ui, bool visible) {
            FXFigureBoardPreference pref = FXFigureBoardPlugin.Instance.Preferences;
            ui.name.Visible = visible;
            ui.ask.Visible = visible;
            ui.bid.Visible = visible;
            ui.diff.Visible = visible;
            ui.longSwap.Visible = visible;
            ui.shortSwap.Visible = visible;
            ui.rollDate.Visible = visible && pref.ShowSwapRollDate;
        }

        /// <summary>
        /// The name width is the table width minus the value columns; with the roll date shown,
        /// that is 624 - 424 = 200 for flag and caption, 536 - 424 = 112 for caption only, and 520
        /// - 424 = 96 for flag only. Data rows show a flag with padded name, the name only, or the
        /// flag only, depending on the style; header rows always show their fixed title and no
        /// image.
        /// </summary>
        private void ApplyPreferenceUI(CurrencyUI ui, CurrentPriceInfoGraphicsSettings setting) {
            CurrentPriceInfoGraphicsSettings.FXFBCaptionStyle style = setting.fxfbFlagAndCaptionStyle;
            
            int height = 24;

            int width = GetTableWidth() - GetFigureControlsTotalWidth();
            Image img = null;
            string caption = "";
            if (ui.header == false) {
                if (style == CurrentPriceInfoGraphicsSettings.FXFBCaptionStyle.FlagAndCaption) {
                    img = GetImage(ui.stock.Profile);
                    // Six full-width spaces push the name past the left-aligned flag image so the
                    // text does not overlap it.
                    caption = "\u3000\u3000\u3000\u3000\u3000\u3000" + ui.stock.Profile.Name;
                }
                else if (style == CurrentPriceInfoGraphicsSettings.FXFBCaptionStyle.CaptionOnly) {
                    img = null;
                    caption = ui.stock.Profile.Name;
                }
                else {
                    img = GetImage(ui.stock.Profile);
                    caption = "";
                }
            }
            
            int x = ui.name.Left;
            int y = ui.name.Top;

            // One clone of the preference font is shared by all of this row's labels.
            Font f = (Font)setting.valueFont.F.Clone();
            
            ui.name.Font = f;
            ui.name.Text = (ui.header ? "通貨ペア" : caption);
            ui.name.Image = ui.header ? null : img;
            ui.name.Size = new Size(width, height);
            x += width;

            ui.ask.ForeColor = setting.askPriceColor.col;
            ui.ask.Font = f;
            ui.ask.Left = x;
            x += ui.ask.Width;

            ui.bid.ForeColor = setting.bidPriceColor.col;
            ui.bid.Font = f;
            ui.bid.Left = x;
            x += ui.bid.Width;

            ui.diff.Font = f;
            ui.diff.Left = x;
            x += ui.diff.Width;
            
            ui.longSwap.ForeColor = setting.swapColor.col;
            ui.longSwap.Font = f;
            ui.longSwap.Left = x;
            x += ui.longSwap.Width;
                        
            ui.shortSwap.ForeColor = setting.swapColor.col;
            ui.shortSwap.Font = f;
            ui.shortSwap.Left = x;
            x += ui.shortSwap.Width;

            ui.rollDate.ForeColor = setting.swapColor.col;
            ui.rollDate.Font = f;
            ui.rollDate.Left = x;
            x += ui.rollDate.Width;

            ui.rollDate.Visible = FXFigureBoardPlugin.Instance.Preferences.ShowSwapRollDate;
            
            // Only data rows take the animation style from the settings; header rows keep their
            // default.
            if (ui.header == false) {
                AnimationLabel.AnimationStyleT style2 = (AnimationLabel.AnimationStyleT)setting.priceAnimationStyle;
                ui.ask.AnimationStyle = style2;
                ui.bid.AnimationStyle = style2;
                ui.diff.AnimationStyle = style2;
            }
        }

        /// <summary>
        /// The name column plus the value columns and one margin, narrowed for styles with a
        /// smaller name area; with the roll date shown, this gives 624 for flag and caption, 536
        /// for caption only, 520 for flag only, and 0 for any other style.
        /// </summary>
        private int GetTableWidth() {
            int width = GetFigureControlsTotalWidth() + NAME_WIDTH + CONTROL_MARGIN;

            switch (VelnonexRoot.FixedPreferences.Chart.CurrentPriceInfoGraphicsSettings.fxfbFlagAndCaptionStyle) {
                case CurrentPriceInfoGraphicsSettings.FXFBCaptionStyle.FlagAndCaption: return width;
                case CurrentPriceInfoGraphicsSettings.FXFBCaptionStyle.CaptionOnly: return width - 88;
                case CurrentPriceInfoGraphicsSettings.FXFBCaptionStyle.FlagOnly: return width - 104;
                default: return 0;
            }
        }

        /// <summary>
        /// Comes to 424 with the roll date and 324 without it, since its 96-pixel width and one
        /// 4-pixel margin are dropped.
        /// </summary>
        private int GetFigureControlsTotalWidth() {
            int width = ASKBID_WIDTH * 2 + DIFF_WIDTH + SWAP_WIDTH * 2 + SWAPROLL_WIDTH + CONTROL_MARGIN * 7;
            if (!FXFigureBoardPlugin.Instance.Preferences.ShowSwapRollDate)
                width -= (SWAPROLL_WIDTH + CONTROL_MARGIN);

            return width;
        }

        /// <summary>
        /// Gets the stock's image from the stock-info extension, or null when no extension is
        /// present.
        /// </summary>
        private Image GetImage(AbstractStockProfile prof) {
            IStockInfoExtension stockInfoX = VelnonexPlugin.Instance.StockInfoExtension;
            if (stockInfoX != null)
                return stockInfoX.GetStockImage(prof);
            else
                return null;
        }

        /// <summary>
        /// Opens the currency-set editor on the current list; on OK, it saves the selected stocks'
        /// codes comma-separated in the preferences and switches the session to them. The dialog is
        /// disposed either way, and the command reports success even when cancelled.
        /// </summary>
        private class EditStockCommand : IPoderosaCommand {
            private FXFigureBoardSession _session;

            public EditStockCommand(FXFigureBoardSession session) {
                _session = session;
            }

            public CommandResult InternalExecute(ICommandTarget target, params Poderosa.IAdaptable[] args) {
                CurrencySetEditor ed = new CurrencySetEditor(_session.Document.GetStockList(), null);
                if (ed.ShowDialog() == DialogResult.OK) {
                    FXFigureBoardPreference pref = FXFigureBoardPlugin.Instance.Preferences;
                    pref.FXFBStockList = Brarevan.StringUtil.ConcatObject<Stock>(ed.SelectedStocks, delegate(Stock s) {
                        return s.Profile.Code;
                    },',');
                    _session.SetCurrentStocks(ed.SelectedStocks);
                }
                ed.Dispose();


                return CommandResult.Succeeded;
            }

            public bool CanExecute(ICommandTarget target) {
                return true;
            }

            public Poderosa.IAdaptable GetAdapter(Type adapter) {
                return BUtil.DefaultGetAdapter(this, adapter);
            }
        }
        public override void OnKeyDown(KeyEventArgs args) {
            base.OnKeyDown(args);
            if (_session.Document.DocumentStatus != VelnonexDocumentStatus.Complete)
                return;
            Keys c = args.KeyCode;
            // Up and Down switch tabs only when the preference selects SwitchTab. Down moves
            // forward.
            if (c == Keys.Up || c == Keys.Down)
                if (VelnonexRoot.FixedPreferences.Chart.UpDownKeyAction == UpDownKeyAction.SwitchTab)
                    SwitchTab(_session, c == Keys.Down);
        }

    }
}
