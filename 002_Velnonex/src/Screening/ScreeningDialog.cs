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
	/// スクリーニングの指定と実行。拡張キットのscreeningを選び、基準日・並べ方・件数・対象を指定して、
	/// 別スレッドで実行する。成功するとResultを持ってOKで閉じる。
	/// </summary>
	public class ScreeningDialog : Form, IScreeningProgressNotifier {
		private ScreeningSchema[] _schemas;

		private Label _schemaLabel;
		private ComboBox _schemaBox;
		private Label _originDateLabel;
		private DateTimePicker _originDatePicker;
		private Label _sortLabel;
		private ComboBox _sortBox;
		private Label _countLabel;
		private ComboBox _countBox;
		private Label _filterLabel;
		private ComboBox _filterBox;
		private Label _progressLabel;
		private ProgressBar _progressBar;
		private Button _okButton;
		private Button _cancelButton;

		private ScreeningExecutor _executor;
		private Thread _thread;
		private ScreeningResult _result;

		public ScreeningDialog() {
			FormUtil.AdjustStyleForModalDialog(this);
			this.Text = "スクリーニング";
			CollectSchemas();

			_schemaLabel = FormUtil.CreateLabel("スクリーニング(&S)");
			_schemaBox = FormUtil.CreateComboBox(ToDescriptions(_schemas));
			_originDateLabel = FormUtil.CreateLabel("基準日(&D)");
			_originDatePicker = new DateTimePicker();
			_originDatePicker.MinDate = new DateTime(1990, 1, 1);
			_originDatePicker.MaxDate = new DateTime(2030, 12, 31);
			_sortLabel = FormUtil.CreateLabel("並べ方(&O)");
			_sortBox = FormUtil.CreateComboBox("大きい順", "小さい順");
			_countLabel = FormUtil.CreateLabel("表示件数(&N)");
			_countBox = FormUtil.CreateComboBox("すべて", "上位100銘柄", "上位50銘柄", "上位20銘柄");
			_filterLabel = FormUtil.CreateLabel("対象銘柄(&T)");
			_filterBox = FormUtil.CreateComboBox("全銘柄", "日経225採用銘柄", "東証一部", "全通貨ペア");
			_progressLabel = FormUtil.CreateLabel("");
			_progressBar = new ProgressBar();
			_okButton = FormUtil.CreateOKButton();
			_okButton.Text = "実行";
			_okButton.DialogResult = DialogResult.None; // 閉じるのは実行完了時(OnComplete)
			_okButton.Click += new EventHandler(OnOK);
			_cancelButton = FormUtil.CreateCancelButton();
			_cancelButton.Click += new EventHandler(OnCancel);

			int x = 8, y = 8, lw = 112, w = 232;
			Label[] labels = new Label[] { _schemaLabel, _originDateLabel, _sortLabel, _countLabel, _filterLabel };
			Control[] boxes = new Control[] { _schemaBox, _originDatePicker, _sortBox, _countBox, _filterBox };
			for(int i=0; i<labels.Length; i++) {
				labels[i].Bounds = new Rectangle(x, y+2, lw, 19);
				boxes[i].Bounds = new Rectangle(x+lw+8, y, w, 19);
				y += 26;
			}
			_progressLabel.Bounds = new Rectangle(x, y, lw+8+w, 19);
			y += 22;
			_progressBar.Bounds = new Rectangle(x, y, lw+8+w, 16);
			y += 24;
			_cancelButton.Location = new Point(x+lw+8+w-_cancelButton.Width, y);
			_okButton.Location = new Point(_cancelButton.Left-8-_okButton.Width, y);
			this.ClientSize = new Size(x+lw+8+w+8, _okButton.Bottom+8);

			this.Controls.AddRange(new Control[] { _schemaLabel, _schemaBox, _originDateLabel, _originDatePicker, _sortLabel, _sortBox,
				_countLabel, _countBox, _filterLabel, _filterBox, _progressLabel, _progressBar, _okButton, _cancelButton });
			this.AcceptButton = _okButton;
			this.CancelButton = _cancelButton;

			// 前回実行したスクリーニングを選んでおく
			int sel = _schemas.Length==0? -1 : 0;
			string last = ScreeningPlugin.Instance.Preferences.LastExecutedScreening;
			for(int i=0; i<_schemas.Length; i++) {
				if(_schemas[i].FullID==last)
					sel = i;
			}
			_schemaBox.SelectedIndex = sel;
			_schemaBox.Enabled = _schemas.Length>0;
			_sortBox.SelectedIndex = 0;
			_countBox.SelectedIndex = 0;
			_filterBox.SelectedIndex = 0;
			_originDatePicker.Value = BDate.ToDateTime(GetLatestDate());
		}

		public ScreeningResult Result {
			get {
				return _result;
			}
		}

		private void CollectSchemas() {
			List<ScreeningSchema> l = new List<ScreeningSchema>();
			foreach(ExtensionKit ek in VelnonexRoot.SchemaRoot.EnumExtensionKits()) {
				foreach(ScreeningSchema s in ek.screening)
					l.Add(s);
			}
			_schemas = l.ToArray();
		}

		private static string[] ToDescriptions(ScreeningSchema[] s) {
			string[] r = new string[s.Length];
			for(int i=0; i<s.Length; i++)
				r[i] = s[i].description.ParseOptionalString(s[i].title.ParseOptionalString(s[i].FullID));
			return r;
		}

		/// <summary>
		/// 代表銘柄(一覧になければ最後の個別銘柄)のローカルデータの最終日、なければ推定の最新取引日。
		/// </summary>
		internal static int GetLatestDate() {
			IStaticQuoteDataLoader loader = VelnonexRoot.DateBasedQuoteProvider.GetDataLoader();
			if(loader==null)
				return BDate.DateTimeToInt(DateTime.Today);
			AbstractStockProfile rep = VelnonexRoot.GlobalStockCollection.FindExact(VelnonexVersionInfo.IsFXEdition? "USDJPY" : "NK225");
			if(rep==null)
				rep = VelnonexRoot.GlobalStockCollection.LastBasicStock;
			int last;
			if(rep!=null && loader.GetLatestDateOfLocalData(rep.Primary, Quote.QuoteUnit.Daily, out last))
				return last;
			return loader.GuessLatestTradeDate;
		}

		private void OnOK(object sender, EventArgs args) {
			// 実行が終わるまでは閉じない
			this.DialogResult = DialogResult.None;
			if(_schemaBox.SelectedIndex<0) {
				BUtil.ShowWarningMessageBox(this, "スクリーニングが指定されていません");
				return;
			}
			ScreeningSchema schema = _schemas[_schemaBox.SelectedIndex];
			ScreeningQuery query = new ScreeningQuery();
			try {
				query.ConstructWithSchema(schema);
			}
			catch(Exception ex) {
				BUtil.ShowWarningMessageBox(this, ex.Message);
				return;
			}
			query.OriginDate = BDate.DateTimeToInt(_originDatePicker.Value);
			query.SortType = _sortBox.SelectedIndex==1? ScreeningSortType.Ascending : ScreeningSortType.Descending;
			query.CountType = (ScreeningResultCountType)_countBox.SelectedIndex;
			query.StaticFilter = (ScreeningFilterType)_filterBox.SelectedIndex;
			ScreeningPlugin.Instance.Preferences.LastExecutedScreening = schema.FullID;

			SetUIEnabled(false);
			_executor = new ScreeningExecutor(query);
			_thread = new Thread(new ThreadStart(Run));
			_thread.Start();
		}

		private void Run() {
			_executor.Execute(this);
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
			_originDatePicker.Enabled = value;
			_sortBox.Enabled = value;
			_countBox.Enabled = value;
			_filterBox.Enabled = value;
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
				_result = _executor.Result;
				if(_result.Count==0) {
					_progressLabel.Text = "";
					BUtil.ShowInformationMessageBox("条件を満たす銘柄はありませんでした");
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
