/*
 * Builds a group box of WinForms controls for picking a test-run currency, a date range, a
 * signal-count cutoff and verbose-log options, and moves values between those controls and the
 * screening plugin's preferences. The constructor creates the controls and lays them out top to
 * bottom, adding the currency row only in the StrategyEditor style. InitUI must then run to fill
 * the signal-count list and load saved choices. CheckDateRangeWithUI validates the pickers and
 * moves the range onto market-open days, and UpdatePreferences writes the choices back. The
 * log-mode handler and SetUIEnabled keep the file-name box and open-after checkbox enabled only
 * while file output is chosen.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using Velnonex.Forms;

using Velnonex;
using Velnonex.Data;
using Velnonex.Values;

using Poderosa;


namespace Velnonex.Screening {
	
	internal class AutoTradingDateLogControls {
		public enum StyleT {
			AutoTrading, //自動売買画面
			StrategyEditor //売買戦略エディタ
		}
		
		public GroupBox _dateGroup;
		
		//テスト実行で使用する通貨
		private Label _testRunStockLabel;
		public ComboBox _testRunStockBox;
		/// <summary>
		/// Holds the profiles in the same order as the names added to _testRunStockBox, so a
		/// selected index maps back to a profile; stays null in the AutoTrading style.
		/// </summary>
		private List<BasicStockProfile> _testRunStockCandidates = null;
		
		//日付設定
		private Label _startDateLabel;
		public DateTimePicker _startDatePicker;
		private Label _endDateLabel;
		public DateTimePicker _endDatePicker;
		
		//検索を打ち切るシグナル発生数
		private Label _signalCountLabel;
		public ComboBox _signalCountBox;
		/// <summary>
		/// Each entry matches an item of _signalCountBox by index, with int.MaxValue shown as the
		/// unlimited label; the preferences store the index, not the value.
		/// </summary>
		public static readonly int[] _signalCountValues = new int[] { 100,1000, int.MaxValue };

		//詳細ログ
		private Label _verboseLogLabel;
		private ComboBox _verboseLogBox;
		private Label   _verboseLogFileLabel;
		public TextBox   _verboseLogFileBox;
		public CheckBox _verboseLogOpenImmediately;
		
		public CheckBox _jaldelioScreeningLimitDateBox;
				

		/// <summary>
		/// Layout uses a running y that grows by 24 pixels per row, with labels at x=8 and inputs
		/// at x=192, and the final y becomes the group height. In AutoTrading style the rows sit at
		/// 16, 40, 64, 88, 112 and 136, giving a height of 160; the StrategyEditor currency row
		/// pushes every later row down by 24.
		/// </summary>
		public AutoTradingDateLogControls(StyleT style) {
			//--------GroupBox--------
			_dateGroup = new GroupBox();

			int y = 16; //縦方向の開始位置
			Size smallTextBox = new Size(128, 19); //短いテキストボックスのサイズ
			Size bigTextBox = new Size(184, 19); //長いテキストボックスのサイズ

			//テスト実行で使用する通貨
			if(style == StyleT.StrategyEditor) {
				_testRunStockLabel = FormUtil.CreateLabel("テスト実行で使用する通貨");
				_testRunStockBox = FormUtil.CreateComboBox();
				
				_testRunStockCandidates = new List<BasicStockProfile>();
				foreach(BasicStockProfile s in VelnonexRoot.GlobalStockCollection.Currencies) {
					_testRunStockCandidates.Add(s);
					_testRunStockBox.Items.Add(s.Name);
				}
				
				_testRunStockLabel.Location = new Point(8, y);
				_testRunStockLabel.Size = bigTextBox;
				_testRunStockBox.Location = new Point(192, y);
				_testRunStockBox.Size = smallTextBox;

				y += 24;
			}
			
			
			//日付設定
			_startDateLabel = new Label();
			_startDatePicker = new DateTimePicker();
			_endDateLabel = new Label();
			_endDatePicker = new DateTimePicker();

			_startDateLabel.Location = new Point(8, y);
			_startDateLabel.Size = bigTextBox;
			_startDateLabel.Text = "開始日";
			_startDateLabel.TextAlign = ContentAlignment.MiddleLeft;

			_startDatePicker.Location = new Point(192, y);
			_startDatePicker.MaxDate = new System.DateTime(2030, 12, 31, 0,0,0,0);
			_startDatePicker.MinDate = new System.DateTime(2000, 1, 1, 0,0,0,0);
			_startDatePicker.ValueChanged += new EventHandler(OnStartDateChanged);

			y += 24;
			
			_endDateLabel.Location = new Point(8, y);
			_endDateLabel.Size = bigTextBox;
			_endDateLabel.Text = "終了日";
			_endDateLabel.TextAlign = ContentAlignment.MiddleLeft;

			_endDatePicker.Location = new Point(192, y);
			_endDatePicker.MaxDate = new System.DateTime(2030,12,31,0,0,0,0);
			_endDatePicker.MinDate = new System.DateTime(2000,1,1,0,0,0,0);
			_endDatePicker.ValueChanged += new EventHandler(OnEndDateChanged);

			y += 24;

			//検索を打ち切るシグナル発生数
			_signalCountLabel = new Label();
			_signalCountBox = new ComboBox();
			_signalCountLabel.Location = new Point(8, y);
			_signalCountLabel.Size = bigTextBox;
			_signalCountLabel.Text = "検索を打ち切るシグナル発生数(&S)";
			_signalCountLabel.TextAlign = ContentAlignment.MiddleLeft;
			_signalCountBox.Location = new Point(192, y);
			_signalCountBox.Size = smallTextBox;
			// DropDownList blocks free text, so once InitUI has added the items the selection
			// always names one of _signalCountValues.
			_signalCountBox.DropDownStyle = ComboBoxStyle.DropDownList;

			y += 24;

			//詳細ログ
			_verboseLogLabel = FormUtil.CreateLabel("詳細ログ(&L)");
			_verboseLogBox   = FormUtil.CreateComboBox(new string[]{"出力しない", "次のファイルに出力"});

			_verboseLogFileLabel = FormUtil.CreateLabel("ファイル名(&F)");
			_verboseLogFileBox = new TextBox();

			_verboseLogOpenImmediately = new CheckBox();
			_verboseLogOpenImmediately.Text = "完了後すぐにログファイルを開く(&I)";

			_verboseLogLabel.Location = new Point(8, y);
			_verboseLogLabel.Size = bigTextBox;
			_verboseLogBox.Location = new Point(192,y);
			_verboseLogBox.Size = smallTextBox;
			_verboseLogBox.SelectedIndexChanged += new EventHandler(OnVerboseLogBoxSelectedIndexChanged);

			y += 24;

			_verboseLogFileLabel.Location = new Point(8, y);
			_verboseLogFileLabel.Size = bigTextBox;
			_verboseLogFileBox.Location = new Point(192, y);
			// Reuses the date picker's width so the file box lines up with the pickers above it.
			_verboseLogFileBox.Size = new Size(_startDatePicker.Width, 24);

			y += 24;

			_verboseLogOpenImmediately.Location = new Point(8,y);
			_verboseLogOpenImmediately.Size = new Size(200, 19);
			
			
			if(BRuntimeOpts.ENABLE_JALDELIO_SCREENING) {
				_jaldelioScreeningLimitDateBox = new CheckBox();
				_jaldelioScreeningLimitDateBox.Text = "別途指定の基準日でのみ取引する";
				// Shares the row of the open-immediately checkbox, starting at x=208 where that
				// checkbox (x=8, width 200) ends.
				_jaldelioScreeningLimitDateBox.Bounds = new Rectangle(208, y, 200, 19);
			}

			y += 24;


			//コントロール追加
			if(style == StyleT.StrategyEditor) {
				_dateGroup.Controls.Add(_testRunStockLabel);
				_dateGroup.Controls.Add(_testRunStockBox);
			}
			
			_dateGroup.Controls.Add(_startDateLabel);
			_dateGroup.Controls.Add(_startDatePicker);
			_dateGroup.Controls.Add(_endDateLabel);
			_dateGroup.Controls.Add(_endDatePicker);
			_dateGroup.Controls.Add(_signalCountLabel);
			_dateGroup.Controls.Add(_signalCountBox);
			_dateGroup.Controls.Add(_verboseLogLabel);
			_dateGroup.Controls.Add(_verboseLogBox);
			_dateGroup.Controls.Add(_verboseLogOpenImmediately);
			_dateGroup.Controls.Add(_verboseLogFileLabel);
			_dateGroup.Controls.Add(_verboseLogFileBox);
			
			// The checkbox is only created when the runtime option is on, so null here means the
			// option is off.
			if(_jaldelioScreeningLimitDateBox != null) {
				_dateGroup.Controls.Add(_jaldelioScreeningLimitDateBox);
			}
			
			_dateGroup.FlatStyle = FlatStyle.System;
			_dateGroup.Name = "_dateGroup";
			_dateGroup.Size = new Size(464, y);
			_dateGroup.TabStop = false;
			_dateGroup.Text = style == StyleT.AutoTrading ? "３　対象期間など" : "テスト実行の指定";
		}
		
		

		/// <summary>
		/// Fills the signal-count items and loads the saved choices; it relies on the controls made
		/// by the constructor.
		/// </summary>
		public void InitUI() {
			//検索を打ち切るシグナル発生数
			for(int i=0; i<_signalCountValues.Length; i++) {
				_signalCountBox.Items.Add(
					_signalCountValues[i] == int.MaxValue ? "無制限" : _signalCountValues[i].ToString());
			}
			// The stored index is passed with the bounds 0 and Items.Count-1, which is 0 to 2 for
			// the three cutoff values.
			_signalCountBox.SelectedIndex = RuntimeUtil.AdjustIntRange(ScreeningPlugin.Instance.Preferences.SignalCountBoxIndex, 0, _signalCountBox.Items.Count-1);
			
			//詳細ログ
			_verboseLogBox.SelectedIndex =
				ScreeningPlugin.Instance.Preferences.EnableAutoTradingVerboseLog ? 1 : 0;
			// Calls the handler directly so the file box and checkbox take their enabled state
			// from the selection just set; the sender argument is not read.
			OnVerboseLogBoxSelectedIndexChanged(_verboseLogFileBox, null);
			_verboseLogFileBox.Text = ScreeningPlugin.Instance.Preferences.AutoTradingVerboseLogFileName;
			_verboseLogOpenImmediately.Checked = ScreeningPlugin.Instance.Preferences.AutoTradingVerboseLogImmediatelyOpen;
			
			//テスト実行で使用する通貨
			if(_testRunStockBox != null && _testRunStockBox.Items.Count > 0) {
				// Selects the first currency so TestRunStock has a valid index to read.
				_testRunStockBox.SelectedIndex = 0;
			}
		}
		
		public BasicStockProfile TestRunStock {
			// Reads the candidate list parallel to the combo items; this needs the StrategyEditor
			// style and a selection, because in AutoTrading style both fields are null.
			get { return _testRunStockCandidates[_testRunStockBox.SelectedIndex]; }
		}

		

		private void OnVerboseLogBoxSelectedIndexChanged(object sender, EventArgs args) {
			_verboseLogFileBox.Enabled = UIOutputVerboseLog();
			_verboseLogOpenImmediately.Enabled = _verboseLogFileBox.Enabled;
		}
		
		public bool UIOutputVerboseLog() {
			// Index 1 is the item for writing the log to the named file.
			return _verboseLogBox.SelectedIndex == 1;
		}
		
		
		
		public void SetUIEnabled(bool value) {
			_startDatePicker.Enabled = value;
			_endDatePicker.Enabled = value;
			_signalCountBox.Enabled = value;
			_verboseLogBox.Enabled = value;
			// When re-enabling, the log-file controls come back only if file output is selected,
			// matching the rule in the selection handler.
			_verboseLogFileBox.Enabled  = value && UIOutputVerboseLog();
			_verboseLogOpenImmediately.Enabled = value && UIOutputVerboseLog();
		}

		
		
		
		private void OnStartDateChanged(object sender, EventArgs args) {
		}

		private void OnEndDateChanged(object sender, EventArgs args) {
		}

		//期間指定のチェックをする。正常な場合true
		public bool CheckDateRangeWithUI(out int start_date, out int end_date) {
			// Both out values are assigned before any check, so they are set even when false is
			// returned; on failure a warning box is shown on the owning form.
			start_date = BDate.DateTimeToInt(_startDatePicker.Value);
			end_date = BDate.DateTimeToInt(_endDatePicker.Value);
			
			// Compares full DateTime values, so a start date of today passes and only later dates
			// are rejected.
			if(_startDatePicker.Value.CompareTo(System.DateTime.Today) > 0) {
				BUtil.ShowWarningMessageBox(_dateGroup.FindForm(), "開始日が未来です。");
				return false;
			}
			
			// An equal start and end are accepted; only a start after the end is rejected.
			if(_startDatePicker.Value.CompareTo(_endDatePicker.Value) > 0) {
				BUtil.ShowWarningMessageBox(_dateGroup.FindForm(), "終了日が開始日の先に設定されています。");
				return false;
			}
			
			// The FX edition checks days against the FX market calendar, other editions against
			// the Japan calendar.
			MarketCalendar marketCal = VelnonexVersionInfo.IsFXEdition ? MarketCalendar.FXMarket : MarketCalendar.Japan;
			// The start moves forward to the next open day and the end moves back to the previous
			// one, so a start on a closed day becomes the first open day after it.
			while(!MarketUtil.IsMarketOpenDate(marketCal, start_date)) {
				start_date = MarketUtil.NextMarketOpenDate(marketCal, start_date);
			}

			while(!MarketUtil.IsMarketOpenDate(marketCal, end_date)) {
				end_date = MarketUtil.PrevMarketOpenDate(marketCal, end_date);
			}

			return true;
		}
		
		/// <summary>
		/// Saves the log choices and the signal-count index to the shared preferences object; the
		/// currency and dates are not saved here.
		/// </summary>
		public void UpdatePreferences() {
			ScreeningPreferences pref = ScreeningPlugin.Instance.Preferences;
			pref.EnableAutoTradingVerboseLog = UIOutputVerboseLog();
			pref.AutoTradingVerboseLogFileName = _verboseLogFileBox.Text;
			pref.AutoTradingVerboseLogImmediatelyOpen = _verboseLogOpenImmediately.Checked;
			pref.SignalCountBoxIndex = _signalCountBox.SelectedIndex;
		}
	}
}
