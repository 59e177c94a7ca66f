/*
 * Collects a provider, account, password and date range, then downloads daily price data on a
 * background thread. OnStart builds the list of exchange business days in the range and runs the
 * external data manager's DailyUpdate on the UI thread. It then hands a provider-specific
 * DailyDataUpdateProcess to WorkMain on a new thread, which reports progress back through
 * IProcessHost; these callbacks marshal onto the UI thread with Invoke. On success
 * SuccessfullyExit saves the settings, notifies the server, reloads daily data and closes. A
 * non-null _downloadThread marks a running download, and Escape and Cancel check it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Velnonex.ExternalData;
using Velnonex.Forms;
using Poderosa;
using Brarevan.LocationOperation;
using Velnonex.Data;
using BasicRoot = Velnonex.VelnonexRoot;

using Velnonex.Screening;

namespace Velnonex.Personal {

    /// <summary>
	/// 日足データの取得ダイアログです。
	/// </summary>
	internal class DailyDataUpdateDialog : Form, DailyDataUpdateProcess.IProcessHost {

		//GUI
		private Label _explanation;
		private Label _providerLabel;
		private ComboBox _providerBox;
		private Label _accountLabel;
		private TextBox _accountBox;
		private Label _passwordLabel;
		private TextBox _passwordBox;
		private Label _startDateInfoLabel;
		private Label _endDateInfoLabel;
		private ProgressBar _progressBar;
		private Label _progressLabel;
		private DateTimePicker _startDatePicker;
		private DateTimePicker _endDatePicker;
		private Button _startButton;
		private Button _cancelButton;
		
		//更新処理関連
		private Thread _downloadThread;

		public DailyDataUpdateDialog()	{
			Velnonex.Forms.FormUtil.AdjustStyleForModalDialog(this);
			this.Text="日足データダウンロード";
			//LEFT SIDE

			_explanation = new Label();
			_providerLabel = new Label();
			_providerLabel.Text ="データ提供元(&D)";
			// Item order matters: SelectedIndex is cast to and from DailyDataProvider, and OnStart
			// treats index 0 as the first provider and any other index as the second.
			_providerBox = Velnonex.Forms.FormUtil.CreateComboBox( new string[]{"データ・ゲット四本値", "heavens-door"});
			_accountLabel = new Label();
			_accountLabel.Text = "アカウント(&A)";
			_accountBox = new TextBox();
			_passwordLabel = new Label();
			_passwordLabel.Text = "パスワード(&P)";
			_passwordBox = new TextBox();
			_passwordBox.PasswordChar = '*';
			_progressBar = new ProgressBar();
			_progressLabel = new Label();
			_startButton = new Button();
			_startButton.Text = "開始";
			_startButton.DialogResult = DialogResult.None; // 閉じるのは取得完了時(SuccessfullyExit)
			_startButton.Click += new System.EventHandler(OnStart);
			_cancelButton = new Button();
			_cancelButton.Text = "キャンセル";
			// Cancel stays disabled until SetEnabledForDownload(false) runs at download start.
			_cancelButton.Enabled = false;
			_cancelButton.DialogResult = DialogResult.Cancel;
			_cancelButton.Click += new System.EventHandler(OnCancel);

			_startDateInfoLabel = new Label();
			_startDateInfoLabel.Text = "データ取得開始日付";
			_startDatePicker = new DateTimePicker();
			_startDatePicker.MaxDate = new DateTime(2099, 12, 31);
			_startDatePicker.MinDate = new DateTime(2008, 1, 1);

			_endDateInfoLabel = new Label();
			_endDateInfoLabel.Text = "データ取得終了日付";
			_endDatePicker = new DateTimePicker();
			_endDatePicker.MaxDate = new DateTime(2099, 12, 31);
			_endDatePicker.MinDate = new DateTime(2008, 1, 1);

			//ウィンドウサイズ設定
			_explanation.Text = "日足データと信用残のダウンロードを行います。\r\n下記のアカウント欄にはデータゲット社, またはheavens-doorに登録したID（通常はメールアドレス）、パスワードを入力してください。";
			RectOp op = new Brarevan.LocationOperation.RectangleOperatorBuilder()
				.Shrink(4) //全体を多少縮める
				.SplitFixed(SplitDir.TOP, 64) //左上
				.ProbeControl(_explanation).CloseBranch() //データ提供元
				.SplitTop(24) //以下左側
				   .PlaceControl(ContentAlignment.TopLeft, _providerLabel, 120, 19)
				   .RightControl(_providerBox, 120, 19).CloseBranch()
				.SplitTop(24)
				   .PlaceControl(ContentAlignment.TopLeft, _accountLabel, 120, 19)
				   .RightControl(_accountBox, 120, 19).CloseBranch()
				.SplitTop(24)
				   .PlaceControl(ContentAlignment.TopLeft, _passwordLabel, 120, 19)
				   .RightControl(_passwordBox, 120, 19).CloseBranch()
				.SplitTop(24)
				   .PlaceControl(ContentAlignment.TopLeft, _startDateInfoLabel, 120, 19)
				   .RightControl(_startDatePicker, 120, 19).CloseBranch()
				.SplitTop(24)
				   .PlaceControl(ContentAlignment.TopLeft, _endDateInfoLabel, 120, 19)
				   .RightControl(_endDatePicker, 120, 19).CloseBranch()

				.SplitTop(24) //以下左側
					.PlaceControl(ContentAlignment.TopLeft, _progressLabel, 200, 19).CloseBranch()
				.SplitFixed(SplitDir.TOP, 24)
					.ProbeControl(_progressBar).CloseBranch()
					.PlaceControl(ContentAlignment.BottomRight, _cancelButton, 64, 24)
					.LeftControl(_startButton, 64, 24)
				.Finish();
			// The client size is set before op.Rect so the layout is computed against the final
			// client rectangle.
			this.ClientSize = new Size(320, 264);
			op.Rect(this.ClientRectangle);
			this.Controls.AddRange(new Control[]{_explanation,_providerLabel, _providerBox,_accountLabel,_accountBox,_passwordLabel,_passwordBox,
					 _startDateInfoLabel,_startDatePicker,_endDateInfoLabel,_endDatePicker,_progressLabel, _progressBar,
					 _startButton,_cancelButton});
			this.AcceptButton = _startButton;
			this.CancelButton = _cancelButton;
			
			//値読み出し
			_providerBox.SelectedIndex = (int)PersonalPlugin.Instance.Preferences.Provider;
			_accountBox.Text = PersonalPlugin.Instance.Preferences.Account;
			_passwordBox.Text = PersonalPlugin.Instance.Preferences.Password;

			DateTime today = DateTime.Now;
			// Before 19:00 the day's data is treated as not yet available, so defaults are worked
			// out from the previous day; at 15:00 on a Wednesday, today becomes Tuesday.
			if (today.Hour < 19) {
				today = today.AddDays(-1); //開始日はとりあえず前日
			}
			int batch_start_date = PUtil.DateTimeToInt(today);
			int latest0101;
			// If the local file for code 0101 already has data, the start date defaults to the
			// next market day after its last stored date, so only missing days are fetched;
			// otherwise it falls back to the adjusted today.
			if(PUtil.SneakDailyDataLastDate("0101", out latest0101)) {
				_startDatePicker.Value = PUtil.IntToDateTime(PUtil.NextMarketOpenDate(latest0101)); //終了日の翌日
			}
			else {
				_startDatePicker.Value = PUtil.IntToDateTime(batch_start_date);
			}
		
			DateTime batch_end;
			// The end date is today when that is an exchange business day, otherwise the business
			// day before it.
			if(MarketUtil.IsMarketOpenDate(MarketCalendar.TSE, today)) {
				batch_end = today; //開始日 と 終了日が同じ場合、土日判定より前に投入日の有無の判定が来るように。
			}
			else {
				batch_end = PUtil.IntToDateTime(PUtil.PrevMarketOpenDate(batch_start_date));
			}
		
			// The end date is raised to the start date if earlier, so the pickers never open with
			// start after end.
			if (batch_end.CompareTo(_startDatePicker.Value) < 0) {
				batch_end = _startDatePicker.Value;
			}

			_endDatePicker.Value = batch_end;
		}

		
		#region GUIイベント処理

		private void OnStart(object sender, EventArgs args) { //ダウンロード開始
			this.DialogResult = DialogResult.None; //OKボタンでも閉じさせない
			
			try {

				if (_startDatePicker.Value.CompareTo(_endDatePicker.Value) > 0) {
					PUtil.ShowWarningMessageBox(this, "取得終了日が取得開始日の先に設定されています。");
					return;
				}
				
				//データ取得期間の市場営業日の日付リスト
				List<int> list = new List<int>();
				DateTime t = _startDatePicker.Value;
				while (t.CompareTo(_endDatePicker.Value) <= 0) {
					int date = PUtil.DateTimeToInt(t);
					if (MarketUtil.IsMarketOpenDate(MarketCalendar.TSE, t)) {
						list.Add(date);
					}
					t = t.AddDays(1);
				}
				if (list.Count == 0) {
					PUtil.ShowWarningMessageBox(this, "期間内に営業日がありません。");
					return;
				}
				
				
				// Inputs and Start are locked before any work begins, so the values read below
				// can't change mid-download.
				SetEnabledForDownload(false);
				
				//ほかのデータと組み合わせるのに必要になるので、これは先に実行しておく
				IExternalDataManager edm = ( IExternalDataManager)PersonalPlugin.Instance.PoderosaWorld.PluginManager.FindPlugin("jp.co.dravavan.tactico.externalData", typeof(IExternalDataManager));
				// DailyUpdate receives the same business-day list that the download process is
				// built with.
				edm.DailyUpdate(list.ToArray());

				DailyDataUpdateProcess process;
				// Index 0 selects the first provider's process, and every other index selects the
				// second.
				if (_providerBox.SelectedIndex == 0) {
					process = new WelvoTroDailyDataUpdateProcess(this, _accountBox.Text, _passwordBox.Text, list.ToArray());
				}
				else {
					process = new HeavensDoorDataUpdateProcess(this, _accountBox.Text, _passwordBox.Text, list.ToArray());
				}

				//スレッド開始
				_downloadThread = new Thread(new ParameterizedThreadStart(WorkMain));
				_downloadThread.Start(process);

			}
			catch (Exception ex) {
				PUtil.ShowWarningMessageBox(this, ex.Message); //涙目警報
			}
		}

		/// <summary>
		/// Runs on the download thread. On success it uses Invoke to run SuccessfullyExit on the UI
		/// thread, and a failed Start shows the process's ErrorMessage. ThreadInterruptedException
		/// is not reported, and the finally clears _downloadThread so Escape can close the dialog
		/// again.
		/// </summary>
		[STAThread]
		private void WorkMain(object p_) {
			try {
				DailyDataUpdateProcess process = (DailyDataUpdateProcess)p_;
				if (process.Start()) { //起動
					this.Invoke(new VoidVoidDelegate(SuccessfullyExit));
				}
				else {
					PUtil.ShowWarningMessageBox(this, process.ErrorMessage);
				}
			}
			catch (Exception ex) {
				if (!(ex is ThreadInterruptedException))
					PUtil.ShowWarningMessageBox(this, ex.Message);
			}
			finally {
				_downloadThread = null;
			}
		}

		/// <summary>
		/// Runs on the UI thread after a successful download. Account, password and provider are
		/// saved only here, so values typed for a failed attempt are not kept; any exception leaves
		/// the dialog open with a warning.
		/// </summary>
		private void SuccessfullyExit() {
			try {
				PersonalPlugin.Instance.Preferences.Account = _accountBox.Text;
				PersonalPlugin.Instance.Preferences.Password = _passwordBox.Text;
				PersonalPlugin.Instance.Preferences.Provider = (DailyDataProvider)_providerBox.SelectedIndex;
				NotifyDravavanServer(); //ライセンスチェック兼サーバー側でのアップデート記録
				PersonalPlugin.Instance.ExecReloadDailyDataCommand();

				Close();
			}
			catch (Exception ex) {
				PUtil.ShowWarningMessageBox(this, ex.Message); //涙目警報
			}
		}

		/// <summary>
		/// true restores editing and disables Cancel, while false locks every input and Start and
		/// enables only Cancel.
		/// </summary>
		private void SetEnabledForDownload(bool enabled) {
			_providerBox.Enabled = enabled;
			_accountBox.Enabled = enabled;
			_passwordBox.Enabled = enabled;
			_startDatePicker.Enabled = enabled;
			_endDatePicker.Enabled = enabled;
			_startButton.Enabled = enabled;
			_cancelButton.Enabled = !enabled;
		}

	
		/// <summary>
		/// Sends the account, index file version, a legacy flag and the app version as query
		/// parameters. On HTTP 200 the response body replaces index.txt in the data home directory,
		/// and a copy failure deletes the partial file before rethrowing. A WebException is caught
		/// and dropped, so a failed notice does not stop the success path.
		/// </summary>
		private void NotifyDravavanServer() {
			bool legacy_download = false;
			
			int first5401;
			if(PUtil.SneakDailyDataFirstDate("5401", out first5401)) {
				legacy_download = first5401 < 19901231; 	//最初の日付が1990年より前ならばLフラグオンとし、古いデータの更新を許すようにする
			}

			string req = String.Format("http://vendor.example/tactico/startup/welvotro.cgi?ac={0}&iv={1}&ld={2}&cv={3}",
				_accountBox.Text,
				PersonalPlugin.Instance.IndexFile.VersionInfo,
				legacy_download ? "L" : "", 
				VelnonexVersionInfo.VELNONEX_VERSION);
			try {
				HttpWebRequest hwr = PUtil.CreateHttpWebRequest(req);
				hwr.AllowAutoRedirect = true;
				HttpWebResponse response = (HttpWebResponse)hwr.GetResponse();

				if (response.StatusCode == HttpStatusCode.OK) {
					//意味はないがindex.txtを上書きしておく。Atomでindex.txtを更新したことになる。
					string path = PersonalPlugin.Instance.VelnonexEnvironment.DataHomeDir + "index.txt";
					FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write);
					try {
						PUtil.CopyStream(response.GetResponseStream(), fs, 16384);
					}
					catch {
						fs.Close();
						File.Delete(path);
						throw;
					}
					fs.Close();
					response.Close();
				}
			}
			catch (WebException ex) {
				HttpWebResponse response = (HttpWebResponse)ex.Response;
				if (response != null) {
					HttpStatusCode code = response.StatusCode;
				}
			}
		}
		#endregion

		#region ダウンロード

		//オーバーライド。キーが上に飛んだときにエスケープキーその他で戻す主義
		protected override bool ProcessDialogKey(Keys keyData) {
			// Escape closes the dialog only when no download thread is running; during a download
			// it falls through to the default handling.
			if (keyData == Keys.Escape && _downloadThread == null) {
				Close();
				return true;
			}
			else {
				return base.ProcessDialogKey(keyData);
			}
		}

		#endregion

		#region DLOProcessHostの処理
		private delegate void SetProgressCountDelegate(int stock_count, int max_count);
		private delegate void SetProgressLabelDelegate(string msg);

		/// <summary>
		/// Aborts the download thread if one exists and re-enables the inputs; the button's
		/// DialogResult.Cancel also closes the modal dialog.
		/// </summary>
		private void OnCancel(object sender, EventArgs args) {
			if (_downloadThread != null)
				_downloadThread.Abort();
			SetEnabledForDownload(true);
		}


		/// <summary>
		/// Called from the download thread, so the label update is marshalled with Invoke, which
		/// blocks until the UI thread has run it.
		/// </summary>
		public void OnDownloadStart(string msg) {
			this.Invoke(new SetProgressLabelDelegate(SetProgressLabel), msg);
		}

		private void SetProgressLabel(string msg) {
			_progressLabel.Text = msg;
		}

		/// <summary>
		/// Throttles UI updates to every tenth item. With 25 items, WriteData passes counts 0 to 24
		/// and only 0, 10 and 20 are shown.
		/// </summary>
		public void OnImportData(int stock_count, int max_count) {
			if (stock_count % 10 == 0) {
				this.Invoke(new SetProgressCountDelegate(SetProgressCount), stock_count, max_count);
			}
		}

		/// <summary>
		/// Maximum is set before Value so that Value stays within range when max_count grows.
		/// </summary>
		private void SetProgressCount(int stock_count, int max_count) {
			_progressBar.Maximum = max_count;
			_progressBar.Value = stock_count;
			_progressLabel.Text = String.Format("アップデート中... {0} / {1}",
				stock_count, max_count);
		}
		#endregion
	} //end of class
}
