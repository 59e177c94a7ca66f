using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using Velnonex.Data;
using Velnonex.Environment;
using Velnonex.Forms;
using Velnonex.Values;

namespace Velnonex.Screening {
	/// <summary>
	/// 自動売買検証の指定と実行。拡張キットのautotradingを選び、対象銘柄と期間を指定して別スレッドで検証する。
	/// 成功するとResultを持ってOKで閉じる。
	/// </summary>
	internal class AutoTradingDialog : Form, IScreeningProgressNotifier {
		private AutoTradingSchema[] _schemas;

		private GroupBox _schemaGroup;
		private ComboBox _schemaBox;
		private Label _parameterLabel;
		private GroupBox _targetGroup;
		private ComboBox _filterBox;
		private Label _codeLabel;
		private TextBox _codeBox;
		private AutoTradingDateLogControls _dateLog;
		private Label _progressLabel;
		private ProgressBar _progressBar;
		private Button _okButton;
		private Button _cancelButton;

		private AutoTradingExecution _execution;
		private Thread _thread;
		private AutoTradingResult _result;

		public AutoTradingDialog() {
			FormUtil.AdjustStyleForModalDialog(this);
			this.Text = "自動売買検証";
			CollectSchemas();

			_schemaGroup = new GroupBox();
			_schemaGroup.Text = "１　売買ルール";
			_schemaBox = FormUtil.CreateComboBox(ToDescriptions(_schemas));
			_schemaBox.SelectedIndexChanged += new EventHandler(OnSchemaChanged);
			_parameterLabel = FormUtil.CreateLabel("");
			_schemaBox.Bounds = new Rectangle(8, 16, 448, 19);
			_parameterLabel.Bounds = new Rectangle(8, 40, 448, 32);
			_schemaGroup.Controls.AddRange(new Control[] { _schemaBox, _parameterLabel });
			_schemaGroup.Bounds = new Rectangle(8, 8, 464, 80);

			_targetGroup = new GroupBox();
			_targetGroup.Text = "２　対象銘柄";
			_filterBox = FormUtil.CreateComboBox("全銘柄", "日経225採用銘柄", "東証一部", "全通貨ペア");
			_codeLabel = FormUtil.CreateLabel("銘柄コード指定(&C)");
			_codeBox = new TextBox();
			_filterBox.Bounds = new Rectangle(8, 16, 184, 19);
			_codeLabel.Bounds = new Rectangle(208, 18, 120, 19);
			_codeBox.Bounds = new Rectangle(336, 16, 120, 19);
			_targetGroup.Controls.AddRange(new Control[] { _filterBox, _codeLabel, _codeBox });
			_targetGroup.Bounds = new Rectangle(8, 96, 464, 44);

			_dateLog = new AutoTradingDateLogControls(AutoTradingDateLogControls.StyleT.AutoTrading);
			_dateLog._dateGroup.Location = new Point(8, 148);

			int y = _dateLog._dateGroup.Bottom + 8;
			_progressLabel = FormUtil.CreateLabel("");
			_progressLabel.Bounds = new Rectangle(8, y, 464, 19);
			_progressBar = new ProgressBar();
			_progressBar.Bounds = new Rectangle(8, y+20, 464, 16);
			_okButton = FormUtil.CreateOKButton();
			_okButton.Text = "実行";
			_okButton.DialogResult = DialogResult.None; // 閉じるのは実行完了時(OnComplete)
			_okButton.Click += new EventHandler(OnOK);
			_cancelButton = FormUtil.CreateCancelButton();
			_cancelButton.Click += new EventHandler(OnCancel);
			_cancelButton.Location = new Point(472 - _cancelButton.Width, y+44);
			_okButton.Location = new Point(_cancelButton.Left - 8 - _okButton.Width, y+44);
			this.ClientSize = new Size(480, _okButton.Bottom + 8);

			this.Controls.AddRange(new Control[] { _schemaGroup, _targetGroup, _dateLog._dateGroup, _progressLabel, _progressBar, _okButton, _cancelButton });
			this.AcceptButton = _okButton;
			this.CancelButton = _cancelButton;

			_dateLog.InitUI();
			_filterBox.SelectedIndex = VelnonexVersionInfo.IsFXEdition? (int)ScreeningFilterType.AllCurrencies : 0;
			int sel = _schemas.Length==0? -1 : 0;
			string last = ScreeningPlugin.Instance.Preferences.LastExecutedAutoTrading;
			for(int i=0; i<_schemas.Length; i++) {
				if(_schemas[i].FullID==last)
					sel = i;
			}
			_schemaBox.SelectedIndex = sel;
			OnSchemaChanged(this, EventArgs.Empty); // 0は作ったときから選ばれていて変更の通知が来ない
			_schemaBox.Enabled = _schemas.Length>0;

			// 期間は最新のデータまでの1年間
			DateTime end = BDate.ToDateTime(ScreeningDialog.GetLatestDate());
			_dateLog._endDatePicker.Value = end;
			_dateLog._startDatePicker.Value = end.AddYears(-1);
		}

		public AutoTradingResult Result {
			get {
				return _result;
			}
		}

		private void CollectSchemas() {
			List<AutoTradingSchema> l = new List<AutoTradingSchema>();
			foreach(ExtensionKit ek in VelnonexRoot.SchemaRoot.EnumExtensionKits()) {
				foreach(AutoTradingSchema s in ek.autotrading) {
					// エディタで作りかけのものは実行できない
					if(s.editor.ParseOptionalString("")!="incomplete")
						l.Add(s);
				}
			}
			_schemas = l.ToArray();
		}

		private static string[] ToDescriptions(AutoTradingSchema[] s) {
			string[] r = new string[s.Length];
			for(int i=0; i<s.Length; i++)
				r[i] = s[i].description.ParseOptionalString(s[i].title.ParseOptionalString(s[i].FullID));
			return r;
		}

		private void OnSchemaChanged(object sender, EventArgs args) {
			if(_schemaBox.SelectedIndex<0)
				return;
			AutoTradingSchema s = _schemas[_schemaBox.SelectedIndex];
			_parameterLabel.Text = new StringBuilderWithExtensionKitItem(s).Parse(s.parameterDescription.ParseOptionalString(""));
		}

		private void OnOK(object sender, EventArgs args) {
			this.DialogResult = DialogResult.None;
			if(_schemaBox.SelectedIndex<0) {
				BUtil.ShowWarningMessageBox(this, "売買ルールが指定されていません");
				return;
			}
			int start, end;
			if(!_dateLog.CheckDateRangeWithUI(out start, out end))
				return;
			AbstractStockProfile target = null;
			string code = _codeBox.Text.Trim();
			if(code.Length>0) {
				target = VelnonexRoot.GlobalStockCollection.FindExact(code);
				if(target==null) {
					BUtil.ShowWarningMessageBox(this, string.Format("コード {0} の銘柄はありません", code));
					return;
				}
			}

			AutoTradingSchema schema = _schemas[_schemaBox.SelectedIndex];
			AutoTradingQuery query = new AutoTradingQuery();
			try {
				query.ConstructWithSchema(schema);
			}
			catch(Exception ex) {
				BUtil.ShowWarningMessageBox(this, ex.Message);
				return;
			}
			query.StaticFilter = (ScreeningFilterType)_filterBox.SelectedIndex;
			query.SetParameters(start, end, AutoTradingDateLogControls._signalCountValues[_dateLog._signalCountBox.SelectedIndex], target);
			_dateLog.UpdatePreferences();
			ScreeningPlugin.Instance.Preferences.LastExecutedAutoTrading = schema.FullID;

			_execution = new AutoTradingExecution(query);
			if(_dateLog._jaldelioScreeningLimitDateBox!=null && _dateLog._jaldelioScreeningLimitDateBox.Checked) {
				List<int> dates = new List<int>();
				foreach(string t in ScreeningPlugin.Instance.Preferences.JaldelioScreeningDateList.Split(',')) {
					int d;
					if(int.TryParse(t, out d))
						dates.Add(d);
				}
				_execution.SetLimitEntryDates(dates);
			}
			SetUIEnabled(false);
			_thread = new Thread(new ThreadStart(Run));
			_thread.Start();
		}

		private void Run() {
			_execution.Execute(this);
			_thread = null;
		}

		private void OnCancel(object sender, EventArgs args) {
			Thread t = _thread;
			if(t!=null) {
				t.Abort();
				this.DialogResult = DialogResult.None;
			}
		}

		private void SetUIEnabled(bool value) {
			_schemaBox.Enabled = value;
			_filterBox.Enabled = value;
			_codeBox.Enabled = value;
			_dateLog.SetUIEnabled(value);
			_okButton.Enabled = value;
		}

		#region IScreeningProgressNotifier
		public void InitProgress(string comment, int limit_count) {
			Invoke(new VoidVoidDelegate(delegate {
				_progressLabel.Text = comment;
				_progressBar.Maximum = Math.Max(1, limit_count);
				_progressBar.Value = 0;
			}));
		}
		public void OnProgress(int count) {
			Invoke(new VoidVoidDelegate(delegate {
				_progressBar.Value = Math.Min(count+1, _progressBar.Maximum);
			}));
		}
		public void OnComplete() {
			Invoke(new VoidVoidDelegate(delegate {
				_result = _execution.Result;
				ScreeningPreferences pref = ScreeningPlugin.Instance.Preferences;
				if(pref.EnableAutoTradingVerboseLog && pref.AutoTradingVerboseLogImmediatelyOpen && pref.AutoTradingVerboseLogFileName.Length>0) {
					try {
						System.Diagnostics.Process.Start(pref.AutoTradingVerboseLogFileName);
					}
					catch(Exception ex) {
						BUtil.ShowWarningMessageBox(this, ex.Message);
					}
				}
				if(_result.HasTooManyResults)
					BUtil.ShowWarningMessageBox(this, "シグナルの数が上限に達したので検証を打ち切りました");
				if(_result.Count==0) {
					_progressLabel.Text = "";
					BUtil.ShowInformationMessageBox("売買は発生しませんでした");
					SetUIEnabled(true);
					return;
				}
				this.DialogResult = DialogResult.OK;
				Close();
			}));
		}
		public void OnFail(string message) {
			Invoke(new VoidVoidDelegate(delegate {
				_progressLabel.Text = "";
				BUtil.ShowWarningMessageBox(this, message);
				SetUIEnabled(true);
			}));
		}
		public void OnAbort() {
			BeginInvoke(new VoidVoidDelegate(delegate {
				_progressLabel.Text = "中断しました";
				SetUIEnabled(true);
			}));
		}
		#endregion
	}
}
