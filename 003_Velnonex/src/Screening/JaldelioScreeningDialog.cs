/*
 * Modal dialog that screens stocks by how often they rose or fell on a user-chosen list of
 * reference dates, filtered by a minimum trade amount. The dates live in _dateArray, kept sorted
 * and without duplicates, and AdjustDateListBox rebuilds the list box from it so list indices
 * match array indices. OnRun builds a JaldelioScreeningResult on the UI thread, and AsyncRun runs
 * it on a thread-pool thread. AsyncRun then marshals FillResult back, which fills up to 50 rows
 * and saves the date list to the preferences for the next opening. Selecting a row opens a detail
 * dialog and focuses or opens a daily chart of that stock.
 */
using System;

using System.Drawing;
using System.Windows.Forms;

using System.Collections.Generic;

using Poderosa;
using Poderosa.Sessions;
using Velnonex.Forms;
using Velnonex.Data;
using Velnonex.Values;
using Velnonex.Environment;
using Velnonex.Chart;

namespace Velnonex.Screening {
  public class JaldelioScreeningDialog : Form {

        private Label _tradeAmountFilterLabel;
        private ComboBox _tradeAmountFilterBox;

        private Label _dateListLabel;
        private ListBox _dateListBox;
        private DateTimePicker _dateTimePicker;
        private Button _dateAddButton;
        private Button _dateRemoveButton;
        private Button _dateClearButton;

        private Label _methodLabel;
        private ComboBox _methodBox;

        private Label _sortLabel;
        private ComboBox _sortBox;

        private ListView _listView;

        private Button _runButton;
        private Button _exportButton;
        private Button _cancelButton;

        /// <summary>
        /// Chosen reference dates (date part only), sorted ascending; this is the source for both
        /// the list box and each run.
        /// </summary>
        private List<DateTime> _dateArray;
        /// <summary>
        /// The last started run; it stays null until Run is first pressed, and export and row
        /// selection check for that.
        /// </summary>
        private JaldelioScreeningResult _result;

        public JaldelioScreeningDialog() {
            FormUtil.AdjustStyleForModalDialog(this);
            Text = "基準日入力と上昇/下降回数でのスクリーニング";

            _tradeAmountFilterLabel = FormUtil.CreateLabel("売買代金下限(億円)");
            _tradeAmountFilterBox = FormUtil.CreateComboBox();
            // Entries 1 to 10 are in units of 100 million yen, as the label says; OnRun multiplies
            // the selected index + 1 by 100,000,000.
            for (int i = 1; i <= 10; i++)
                _tradeAmountFilterBox.Items.Add(i.ToString());

            _dateListLabel = FormUtil.CreateLabel("基準日");
            _dateListBox = new ListBox();
            _dateListBox.SelectedIndexChanged += new EventHandler(OnDateListSelectedIndexChanged);
            _dateListBox.ScrollAlwaysVisible = true;
            _dateTimePicker = new DateTimePicker();
            _dateAddButton = FormUtil.CreateTextButton("日付追加", new EventHandler(OnAddDate));
            _dateRemoveButton = FormUtil.CreateTextButton("日付１件削除", new EventHandler(OnRemoveDate));
            // Remove and Clear stay disabled until a date row is selected.
            _dateRemoveButton.Enabled = false;
            _dateClearButton = FormUtil.CreateTextButton("日付全件削除", new EventHandler(OnClearDate));
            _dateClearButton.Enabled = false;

            _methodLabel = FormUtil.CreateLabel("検索方法");
            // The item order matters: OnRun casts SelectedIndex straight to
            // JaldelioScreeningMethod.
            _methodBox = FormUtil.CreateComboBox(new String[] { "前日比の上昇/下落", "当日の陽線/陰線" });

            _sortLabel = FormUtil.CreateLabel("出力順序");
            // Index 0 is the plus ordering and index 1 the minus ordering; OnRun passes index 0 as
            // true, and FormatPercentage picks the up or down count from it.
            _sortBox = FormUtil.CreateComboBox(new String[] { "プラス上位50銘柄", "マイナス上位50銘柄"});

            _runButton = FormUtil.CreateTextButton("実行", new EventHandler(OnRun));

            _exportButton = FormUtil.CreateTextButton("CSV出力", new EventHandler(OnExport));

            _listView = new ListView();
            _listView.FullRowSelect = true;
            _listView.GridLines = true;
            _listView.MultiSelect = false;
            _listView.View = View.Details;
            _listView.SelectedIndexChanged += new EventHandler(OnResultViewSelectedIndexChanged);
            ColumnHeader columnHeader = new ColumnHeader();
            columnHeader.Text = "銘柄";
            columnHeader.Width = 100;
            ColumnHeader columnHeader2 = new ColumnHeader();
            columnHeader2.Text = "上昇回数";
            columnHeader2.Width = 64;
            ColumnHeader columnHeader3 = new ColumnHeader();
            columnHeader3.Text = "下落回数";
            columnHeader3.Width = 64;
            ColumnHeader columnHeader4 = new ColumnHeader();
            columnHeader4.Text = "同値回数";
            columnHeader4.Width = 64;
            ColumnHeader columnHeader5 = new ColumnHeader();
            columnHeader5.Text = "上昇/下落割合";
            columnHeader5.Width = 64;
            ColumnHeader[] columnHeaders = new ColumnHeader[] { columnHeader, columnHeader2, columnHeader3, columnHeader4, columnHeader5 };
            _listView.Columns.AddRange(columnHeaders);

            _cancelButton = FormUtil.CreateCancelButton();
            _cancelButton.Text = "閉じる";
            _cancelButton.Click += delegate {
                Close();
            };


            // Labels occupy a 112-pixel column starting at x = 8, and inputs start 8 pixels to its
            // right at x = 128; each row advances y by 24.
            int x = 8, y = x;
            _tradeAmountFilterLabel.Bounds = new Rectangle(x, y, 112, 19);
            _tradeAmountFilterBox.Bounds = new Rectangle(x + 112 + 8, y, 64, 19);
            y += 24;
            _dateListLabel.Bounds = new Rectangle(x, y, 112, 19);
            y += 24;
            _dateListBox.Bounds = new Rectangle(x, y, 112, 128);
            _dateTimePicker.Bounds = new Rectangle(x + 112 + 8, y, 128, 19);
            // The date buttons are stacked to the right of the list box, under the picker,
            // indented 8 more pixels.
            _dateAddButton.Bounds = new Rectangle(x + 112 + 8 + 8, y + 19, 80, 24);
            _dateRemoveButton.Bounds = new Rectangle(x + 112 + 8 + 8, y + 48, 80, 24);
            _dateClearButton.Bounds = new Rectangle(x + 112 + 8 + 8, y + 76, 80, 24);
            y += 128 + 8;
            _methodLabel.Bounds = new Rectangle(x, y, 112, 19);
            _methodBox.Bounds = new Rectangle(x + 112 + 8, y, 144, 19);
            y += 24;
            _sortLabel.Bounds = new Rectangle(x, y, 112, 19);
            _sortBox.Bounds = new Rectangle(x + 112 + 8, y, 144, 19);

            y += 24;
            _runButton.Bounds = new Rectangle(350, y, 64, 24);

            y += 24;
            _listView.Bounds = new Rectangle(x, y, 404, 120);

            y += _listView.Height + 8;
            _exportButton.Bounds = new Rectangle(254, y, 88, 24);
            _cancelButton.Bounds = new Rectangle(350, y, 64, 24);
            y += 24;

            // The client height follows the final y, so rows added above grow the form
            // automatically.
            ClientSize = new Size(420, y + 8);
            this.Controls.AddRange(new Control[] {
                _tradeAmountFilterLabel,
                _tradeAmountFilterBox,
                _dateListLabel,
                _dateListBox,
                _dateTimePicker,
                _dateAddButton,
                _dateRemoveButton,
                _dateClearButton,
                _methodLabel,
                _methodBox,
                _sortLabel,
                _sortBox,
                _runButton,
                _listView,
                _exportButton,
                _cancelButton
            });


            _dateArray = new List<DateTime>();

            // Defaults to the entry 5, which becomes (4 + 1) * 100,000,000 = 500,000,000 in OnRun.
            _tradeAmountFilterBox.SelectedIndex = 5-1;
            _methodBox.SelectedIndex = 0;

            // Saved dates are comma-separated integers converted through BDate; entries that do
            // not parse as Int32 are skipped.
            String s = ScreeningPlugin.Instance.Preferences.JaldelioScreeningDateList;
            String[] byDot = s.Split(',');
            foreach (String tt in byDot) {
                int tti;
                if (Int32.TryParse(tt, out tti))
                    _dateArray.Add(new BDate(tti).ToDateTime());
            }
            // Sorting here means the order of the saved string does not matter.
            _dateArray.Sort();
            AdjustDateListBox();
        }

        private void OnAddDate(object sender, EventArgs args) {
            // Only the date part is kept, so Contains compares whole days and the same day picked
            // at another time is ignored as a duplicate.
            DateTime t = _dateTimePicker.Value.Date;
            if (_dateArray.Contains(t))
                return;

            // Days on which the TYO market calendar is closed are rejected with a warning and not
            // added.
            if (!MarketUtil.IsMarketOpenDate(MarketCalendar.TYO, t)) {
                BUtil.ShowWarningMessageBox("選択された日は市場が開いていません");
                return;
            }

            _dateArray.Add(t);
            // Re-sorting after each add keeps the list chronological.
            _dateArray.Sort();
            AdjustDateListBox();
        }

        private void OnRemoveDate(object sender, EventArgs args) {
            int index = _dateListBox.SelectedIndex;
            // List box rows are built in _dateArray order, so the selected row index is also the
            // array index.
            _dateArray.RemoveAt(index);
            AdjustDateListBox();
        }

        private void OnClearDate(object sender, EventArgs args) {
            _dateArray.Clear();
            AdjustDateListBox();
        }

        private void AdjustDateListBox() {
            // The list is rebuilt from scratch each time, formatted as year/MM/DD with a two-digit
            // month and day.
            _dateListBox.Items.Clear();
            foreach (DateTime t in _dateArray)
                _dateListBox.Items.Add(String.Format("{0}/{1:D2}/{2:D2}", t.Year, t.Month, t.Day));
        }

        private void OnDateListSelectedIndexChanged(object sender, EventArgs args) {
            // Clear is tied to the same selection check as Remove, so both are enabled only while
            // a row is selected.
            bool on = _dateListBox.SelectedIndex != -1;
            _dateRemoveButton.Enabled = on;
            _dateClearButton.Enabled = on;
        }


        private void OnResultViewSelectedIndexChanged(Object sender, EventArgs args) {
            // Clicks before any run, and selection changes that leave nothing selected, do
            // nothing.
            if (_result == null || _listView.SelectedIndices.Count == 0)
                return;

            // Rows were added in result order from index 0, so the row index addresses the same
            // tag.
            JaldelioScreeningResult.StockTag tag = _result.GetStockTagAt(_listView.SelectedIndices[0]);
            JaldelioScreeningResultDialog dlg = new JaldelioScreeningResultDialog(tag.stock, _result.TargetDates);
            // The chart session is found or opened before the modal detail dialog, which blocks
            // until it is closed.
            GetOrCreateTargetSession(tag.stock.Primary);
            dlg.ShowDialog(this);
        }

        private ChartSessionBase GetOrCreateTargetSession(Stock stock) {
            // Reuses the first daily chart session already showing this stock; that session is
            // returned even when it is not Ready and so was not activated.
            foreach (ISession session in VelnonexPlugin.Instance.SessionManager.AllSessions) {
                ChartSessionBase cs = session as ChartSessionBase;
                if (cs != null && cs.GetSourceSchema().ChartUnit == Quote.QuoteUnit.Daily && cs.CurrentStock == stock) {
                    if (cs.ChartDocument.DocumentStatus == VelnonexDocumentStatus.Ready) //リソース未ロード時はフォーカスを与えない(与える意味が無い)
                        VelnonexPlugin.Instance.SessionManager.ActivateDocument(cs.IPoderosaDocument, ActivateReason.ByOperation);
                    return cs;
                }
            }
            //ここに来たら銘柄は一つも開いていない
            ChartSchema targetSchema = VelnonexRoot.SchemaRoot.FindStaticChartSchema(ScreeningPlugin.Instance.Preferences.ChartSchemaForScreeningResultActivation);
            ChartOpenCommand comm = new ChartOpenCommand(targetSchema, stock, ChartOpenCommand.OpenStyleT.AlwaysNewTab);
            VelnonexPlugin.Instance.CommandManager.Execute(comm, VelnonexPlugin.Instance.ActivePoderosaWindow);
            return comm.ResultSession;
        }


        private void OnRun(Object sender, EventArgs args) {
            try {
                // A run with no dates is refused before any result is built.
                if (_dateArray.Count == 0) {
                    BUtil.ShowWarningMessageBox("基準日が指定されていません。");
                    return;
                }

                _listView.Items.Clear();
                JaldelioScreeningMethod method = (JaldelioScreeningMethod)_methodBox.SelectedIndex;
                // Worked example: with the default trade-amount index 4 the floor passed is (4 +
                // 1) * 100,000,000 = 500,000,000; the largest entry, 10, gives 1,000,000,000,
                // which fits in an int. The last argument is true for the plus ordering.
                _result = new JaldelioScreeningResult((_tradeAmountFilterBox.SelectedIndex + 1) * 100000000, _dateArray, method, _sortBox.SelectedIndex == 0);

                _runButton.Text = "計算中";
                // The button stays disabled for the whole run, so a second run cannot start until
                // FillResult or the error path re-enables it.
                _runButton.Enabled = false;
                // Run executes on a thread-pool thread so the dialog stays responsive.
                System.Threading.ThreadPool.QueueUserWorkItem(AsyncRun);
            }
            catch (Exception e) {
                RuntimeUtil.ReportException(e);
            }
        }

        private void AsyncRun(Object state) {
            try {
                _result.Run();
                // Invoke runs FillResult on the UI thread and makes this worker wait until it
                // finishes.
                this.Invoke(new VoidVoidDelegate(FillResult));
            }
            catch (Exception e) {
                RuntimeUtil.ReportException(e);
                // On failure the button is restored asynchronously, and only if the dialog has not
                // been disposed.
                if (!this.IsDisposed)
                    this.BeginInvoke(new VoidVoidDelegate(delegate {
                        _runButton.Text = "実行";
                        _runButton.Enabled = true;
                    }));
            }
        }

        private void FillResult() {
            _runButton.Text = "実行";
            _runButton.Enabled = true;

            _listView.BeginUpdate();
            _listView.Items.Clear();
            // At most 50 rows are shown, matching the top-50 wording of the sort options.
            for (int i = 0; i < Math.Min(50, _result.StockTagCount); i++) {
                JaldelioScreeningResult.StockTag tag = _result.GetStockTagAt(i);
                ListViewItem item = new ListViewItem();
                item.Text = String.Format("{0} {1}", tag.stock.Code, tag.stock.Name);
                item.SubItems.Add(tag.upCount.ToString());
                item.SubItems.Add(tag.downCount.ToString());
                item.SubItems.Add(tag.sameCount.ToString());
                item.SubItems.Add(FormatPercentage(tag));
                _listView.Items.Add(item);
            }
            _listView.EndUpdate();

            // Stocks that lack data for a chosen date are reported as a count after the list is
            // filled.
            if (_result.DataNotFoundStockCount > 0)
                BUtil.ShowWarningMessageBox(String.Format("指定日のデータがない銘柄は{0}個ありました。", _result.DataNotFoundStockCount));

            // Saving the run's dates here makes the next dialog start with them, through the
            // constructor's parsing.
            ScreeningPlugin.Instance.Preferences.JaldelioScreeningDateList = _result.FormatDateList();
        }

        private void OnExport(object sender, EventArgs args) {
            try {
                if (_result == null)
                    return;

                // The row filter accepts every item, so all shown rows are written.
                ListViewUtil.SaveListViewContentToFile("結果の保存", _listView, true, delegate(ListViewItem i) { return true; });
            }
            catch (Exception e) {
                RuntimeUtil.ReportException(e);
            }
        }

        private String FormatPercentage(JaldelioScreeningResult.StockTag tag) {
            // When every date was a no-change day the divisor below would be zero, so a dash is
            // shown instead.
            if (_dateArray.Count == tag.sameCount)
                return "-";

            // The share counts only the dates that were not flat, and it follows the sort box as
            // it is when the rows are formatted. Example: 10 dates with 2 flat and 5 ups gives 5 /
            // (10 - 2) * 100 = 62.50%.
            if (_sortBox.SelectedIndex == 0) //plus
                return String.Format("{0:F2}%", ((double)tag.upCount / (double)(_dateArray.Count - tag.sameCount) * 100d));
            else //minus
                return String.Format("{0:F2}%", ((double)tag.downCount / (double)(_dateArray.Count - tag.sameCount) * 100d));
        }
  }
}
