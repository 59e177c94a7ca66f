/*
 * Runs one pilot auto-trading definition across every combination of its parameter ranges over a
 * date range and writes the results to a CSV file. The constructor gathers definitions from all
 * extension kits, lays out the controls and defaults the range to one year ending at the latest
 * local data date. OnOK validates input, moves the dates onto market open days, opens the writer
 * and starts RunPoint on a worker thread with a PilotAutoTradingExecutor, which reports back
 * through NotifyProgress. RunPoint closes the writer when it ends and closes the dialog through
 * OnComplete on success; OnCancel aborts the worker.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Brarevan.LocationOperation;
using Velnonex.Forms;
using Velnonex.Environment;
using System.Threading;
using System.IO;
using Velnonex.Data;
using Velnonex.Values;

namespace Velnonex.Screening
{
    internal class PilotAutoTradingDialog : Form
    {
        /// <summary>
        /// Definitions shown in the combo box; the combo's selected index indexes this array
        /// directly.
        /// </summary>
        private PilotAutoTrading[] _items;

        private Label _titleLabel;
        private ComboBox _itemBox;
        private Label _outputFileLabel;
        private TextBox _outputFileBox;
        private Label _startDateLabel;
        private DateTimePicker _startDatePicker;
        private Label _endDateLabel;
        private DateTimePicker _endDatePicker;
        private Label _progressLabel;
        private Button _okButton;
        private Button _cancelButton;

        /// <summary>
        /// Worker running RunPoint; null while idle and cleared by RunPoint when it ends.
        /// </summary>
        private Thread _thread;
        /// <summary>
        /// Opened by OnOK and closed in RunPoint's finally block, so once the worker starts it owns
        /// the writer.
        /// </summary>
        private TextWriter _writer;

        public PilotAutoTradingDialog()
        {
            FormUtil.AdjustStyleForModalDialog(this);
            // Must run before ToDescriptions reads _items.
            CollectItems();
            _titleLabel = FormUtil.CreateLabel("ストラテジ(&S)");
            _itemBox = FormUtil.CreateComboBox(ToDescriptions(_items));
            _itemBox.SelectedIndexChanged += this.OnItemBoxChanged;
            _outputFileLabel = FormUtil.CreateLabel("出力CSVファイル(&F)");
            _outputFileBox = new TextBox();
            _startDateLabel = FormUtil.CreateLabel("開始日付(&D)");
            _startDatePicker = new DateTimePicker();
            _endDateLabel = FormUtil.CreateLabel("終了日付(&E)");
            _endDatePicker = new DateTimePicker();
            _startDatePicker.MaxDate = new DateTime(2030, 12, 31);
            _startDatePicker.MinDate = new DateTime(1990, 1, 1);
            _endDatePicker.MaxDate = new DateTime(2030, 12, 31);
            _endDatePicker.MinDate = new DateTime(1990, 1, 1);
            _progressLabel = FormUtil.CreateLabel("");
            _okButton = FormUtil.CreateOKButton();
            _okButton.DialogResult = DialogResult.None; // 閉じるのは実行完了時(OnComplete)
            _cancelButton = FormUtil.CreateCancelButton();
            const int Height = 24;

            // Stacks five rows of Height pixels, the first four split into a 120 pixel label and
            // its input, then places Cancel near the bottom right with OK to its left.
            RectOp op = new RectangleOperatorBuilder()
                .Shrink(4)
                .SplitFixed(SplitDir.Top, Height)
                .SplitFixed(SplitDir.Left, 120)
                .ProbeControl(_titleLabel).CloseBranch()
                .ProbeControl(_itemBox).CloseBranch()
                .SplitFixed(SplitDir.Top, Height)
                .SplitFixed(SplitDir.Left, 120)
                .ProbeControl(_outputFileLabel).CloseBranch()
                .ProbeControl(_outputFileBox).CloseBranch()
                .SplitFixed(SplitDir.Top, Height)
                .SplitFixed(SplitDir.Left, 120)
                .ProbeControl(_startDateLabel).CloseBranch()
                .ProbeControl(_startDatePicker).CloseBranch()
                .SplitFixed(SplitDir.Top, Height)
                .SplitFixed(SplitDir.Left, 120)
                .ProbeControl(_endDateLabel).CloseBranch()
                .ProbeControl(_endDatePicker).CloseBranch()
                .SplitFixed(SplitDir.Top, Height)
                .ProbeControl(_progressLabel).CloseBranch()
                .CornerOffset(RectCorner.RightBottom, -80, -24, _cancelButton.Width, _cancelButton.Height)
                .ProbeControl(_cancelButton)
                .LeftControl(_okButton)
                .Finish();
            this.ClientSize = new Size(300, 156);
            this.Controls.AddRange(new Control[]
                             {
                                 _titleLabel,
                                 _itemBox,
                                 _outputFileLabel,
                                 _outputFileBox,
                                 _startDateLabel,
                                 _startDatePicker,
                                 _endDateLabel,
                                 _endDatePicker,
                                 _progressLabel,
                                 _okButton,
                                 _cancelButton
                             });
            this.Text = "パラメータ横断型自動売買検証";
            this.AcceptButton = _okButton;
            this.CancelButton = _cancelButton;
            // The layout is applied after ClientSize is set so the rectangles fit the final client
            // area.
            op.Rect(this.ClientRectangle);
            _okButton.Click += this.OnOK;
            _cancelButton.Click += this.OnCancel;
            // OnItemBoxChanged is already attached, so selecting index 0 fills the output file box
            // from the first definition; with no definitions the box is disabled and nothing is
            // selected.
            _itemBox.Enabled = _items.Length > 0;
            _itemBox.SelectedIndex = _items.Length == 0 ? -1 : 0;

            {
                IStaticQuoteDataLoader loader = VelnonexRoot.DateBasedQuoteProvider.GetDataLoader();
                int last;
                DateTime dt;
                // The end date defaults to the newest local daily candle of the representative
                // stock, or to the guessed latest trade date when none exists, and the start to
                // one year before it.
                if (loader.GetLatestDateOfLocalData(ScreeningPlugin.Instance.GetRepresentativeStock(), Quote.QuoteUnit.Daily, out last))
                {
                    dt = BDate.ToDateTime(last);
                }
                else
                {
                    // ファイルがない場合、最新取引日で代用。
                    dt = BDate.ToDateTime(loader.GuessLatestTradeDate);
                }
                _endDatePicker.Value = dt;
                dt = dt.AddYears(-1); // 期間は「前回から1年間」です。
                _startDatePicker.Value = dt;
            }
        }

        private void OnItemBoxChanged(object sender, EventArgs args)
        {
            // A definition without an output file leaves whatever path is already in the box.
            string s = _items[_itemBox.SelectedIndex].outputfile.ParseOptionalString("");
            if (s.Length > 0)
            {
                _outputFileBox.Text = s;
            }
        }

        private void CollectItems()
        {
            List<PilotAutoTrading> lst = new List<PilotAutoTrading>();
            foreach (ExtensionKit ek in VelnonexRoot.SchemaRoot.EnumExtensionKits())
            {
                foreach (PilotAutoTrading p in ek.pilotAutotrading)
                {
                    lst.Add(p);
                }
            }
            _items = lst.ToArray();
        }

        private static string[] ToDescriptions(PilotAutoTrading[] t)
        {
            string[] s = new string[t.Length];
            for (int i = 0; i < t.Length; i++)
            {
                // Falls back to the target name when a definition has no description.
                s[i] = t[i].description.ParseOptionalString(t[i].target.ParseMandatoryString());
            }
            return s;
        }

        private void OnOK(object sender, EventArgs args)
        {
            try 
            {
                DialogResult = DialogResult.None;
                // Checks stop at the first failure and leave the dialog open for correction.
                if (_startDatePicker.Value.CompareTo(DateTime.Today) > 0)
                {
                    BUtil.ShowWarningMessageBox(this, "開始日が未来です。");
                    return;
                }
                if (_startDatePicker.Value.CompareTo(_endDatePicker.Value) > 0)
                {
                    BUtil.ShowWarningMessageBox(this, "終了日が開始日の先に設定されています。");
                    return;
                }
                if (_itemBox.SelectedIndex == -1 || _itemBox.Items.Count == 0)
                {
                    BUtil.ShowWarningMessageBox(this, "検証項目が指定されていません");
                    return;
                }
                if (_outputFileBox.Text.Length == 0)
                {
                    BUtil.ShowWarningMessageBox(this, "出力ファイルが指定されていません");
                    return;
                }
                int start = BDate.DateTimeToInt(_startDatePicker.Value);
                int end = BDate.DateTimeToInt(_endDatePicker.Value);
                // The start moves forward and the end moves back onto open dates of the edition's
                // calendar, so a start on a closed day becomes the next open day and the range
                // never grows.
                MarketCalendar cal = VelnonexVersionInfo.IsFXEdition ? MarketCalendar.FXCalendar : MarketCalendar.Standard;
                while (MarketUtil.IsMarketOpenDate(cal, start) == false)
                {
                    start = MarketUtil.NextMarketOpenDate(cal, start);
                }
                while (MarketUtil.IsMarketOpenDate(cal, end) == false)
                {
                    end = MarketUtil.PrevMarketOpenDate(cal, end);
                }
                // Opens for overwrite; a path that cannot be opened throws into the catch below
                // and no thread starts.
                _writer = new StreamWriter(_outputFileBox.Text, false);
                // Disabled so a second run cannot start while the worker owns _writer.
                _okButton.Enabled = false;
                _progressLabel.Text = "準備中です";
                PilotAutoTradingExecutor exec = new PilotAutoTradingExecutor(_items[_itemBox.SelectedIndex], this, start, end);
                // The executor reaches RunPoint as the thread start argument.
                _thread = new Thread(this.RunPoint);
                _thread.Start(exec);
            }
            catch(Exception ex)
            {
                BUtil.ShowWarningMessageBox(ex.Message);
            }
        }

        /// <summary>
        /// Abort raises ThreadAbortException inside RunPoint, which swallows it and still closes
        /// the writer in finally.
        /// </summary>
        private void OnCancel(object sender, EventArgs args)
        {
            if(_thread != null)
            {
                _thread.Abort();
            }
        }

        /// <summary>
        /// Reached on the UI thread through Invoke from RunPoint.
        /// </summary>
        private void OnComplete()
        {
            BUtil.ShowInformationMessageBox("完了しました");
            this.Close();
        }

        /// <summary>
        /// Runs on the worker thread, so every control change goes through Invoke or BeginInvoke.
        /// </summary>
        private void RunPoint(object p)
        {
            PilotAutoTradingExecutor exec = (PilotAutoTradingExecutor)p;
            try
            {
                exec.Execute(_writer);
                this.Invoke(new VoidVoidDelegate(this.OnComplete));
            }
            catch(ThreadAbortException)
            {
            }
            catch(Exception ex)
            {
                Poderosa.RuntimeUtil.ReportException(ex);
                // Re-enables OK so another run can be started, unless the form is already
                // disposed.
                if(!this.IsDisposed)
                    this.BeginInvoke(new VoidVoidDelegate(delegate { _okButton.Enabled = true; }));
            }
            finally
            {
                _writer.Close();
                _thread = null;
            }
        }

        /// <summary>
        /// Used by the executor to call NotifyProgress on the dialog's thread through Invoke, since
        /// it touches a control.
        /// </summary>
        public delegate void NotifyProgressDelegate(string msg);

        public void NotifyProgress(string msg)
        {
            _progressLabel.Text = msg;
        }
    }
}
