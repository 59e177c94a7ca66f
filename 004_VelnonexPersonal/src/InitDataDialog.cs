/*
 * Offers a modal choice between downloading the standard data archive and using a zip file the
 * user already has, then imports the chosen archive. OnOK does all the work on the UI thread. It
 * downloads to a temp file when needed, extracts into DataHomeDir through PUtil.Unzip and runs the
 * plugin's reload command, and only then sets DialogResult to OK, which closes the dialog. Any
 * failure restores the title, shows a warning and leaves the dialog open for another attempt.
 */
using System;
using System.Windows.Forms;
using Velnonex.Forms;
using Brarevan;
using System.Net;
using System.IO;

namespace Velnonex.Personal {
    internal class InitDataDialog : Form {

        private Label _explanation;
        private RadioButton _defaultData;
        private RadioButton _externalData;
        private TextBox _fileNameBox;
        private Button _openFileDialogButton;
        private Button _okButton;
        private Button _cancelButton;

        public InitDataDialog() {
            FormUtil.AdjustStyleForModalDialog(this);
            this.Text = "データの初期化";

            _explanation = new Label();
            _explanation.Text = "データの初期化をすると、株価データはすべてリセットされます。詳細はCyritiaのWebサイトをご覧ください。\nこの操作は初回起動時のみ必要ですが、数分程度の時間がかかります。";

            _defaultData = new RadioButton();
            _defaultData.Text = "標準配布のデータをダウンロードして取り込む";

            _externalData = new RadioButton();
            _externalData.Text = "別途入手した次のファイルを使用";

            _fileNameBox = new TextBox();

            _openFileDialogButton = new Button();
            _openFileDialogButton.Text = "...";
            _openFileDialogButton.Click += OnOpenFileDialog;

            _okButton = new Button();
            _okButton.Text = "OK";
            _okButton.DialogResult = DialogResult.None; // 閉じるのは取り込み完了時(OnOK)
            _okButton.Click += OnOK;
            // Pressing Enter runs OnOK, which closes the dialog only after a successful import.
            this.AcceptButton = _okButton;

            _cancelButton = new Button();
            _cancelButton.Text = "キャンセル";
            _cancelButton.DialogResult = DialogResult.Cancel;
            this.CancelButton = _cancelButton;

            // The handler is wired before Checked is set so that setting it runs the handler once,
            // disabling the file box and browse button at the start. Only _defaultData is hooked:
            // the two radios share a container, so choosing either one changes
            // _defaultData.Checked and fires this event.
            _defaultData.CheckedChanged += OnRadioCheckedChanged;
            _defaultData.Checked = true;

            // Shrinks the client area by 4 pixels, then cuts bands from the top: 64 pixels for the
            // explanation, and 24 each for the two radio buttons and the file row. Cancel goes in
            // the bottom-right corner with OK to its left.
            Brarevan.LocationOperation.RectOp rop = new Brarevan.LocationOperation.RectangleOperatorBuilder()
                .Shrink(4)
                .SplitFixed(Brarevan.LocationOperation.SplitDir.VERT, 64)
                    .ProbeControl(_explanation)
                .CloseBranch()
                .SplitFixed(Brarevan.LocationOperation.SplitDir.VERT, 24)
                    .ProbeControl(_defaultData)
                .CloseBranch()
                .SplitFixed(Brarevan.LocationOperation.SplitDir.VERT, 24)
                    .ProbeControl(_externalData)
                .CloseBranch()
                .SplitFixed(Brarevan.LocationOperation.SplitDir.VERT, 24)
                    .PlaceControl(System.Drawing.ContentAlignment.TopLeft, _fileNameBox, 240, 19)
                    .RightControl(_openFileDialogButton, 24, 19)
                .CloseBranch()
                .PlaceControl(System.Drawing.ContentAlignment.BottomRight, _cancelButton, 64, 24)
                   .LeftControl(_okButton, 64, 24)
           .Finish();

            // The size is set before rop.Rect so that the layout is computed from the final client
            // rectangle.
            this.Size = new System.Drawing.Size(320, 200);
            rop.Rect(this.ClientRectangle);

            this.Controls.AddRange(new Control[] { _explanation, _defaultData, _externalData, _fileNameBox, _openFileDialogButton, _okButton, _cancelButton });
        }

        private void OnRadioCheckedChanged(object sender, EventArgs argS) {
            bool b = _defaultData.Checked;
            _fileNameBox.Enabled = !b;
            _openFileDialogButton.Enabled = !b;
        }

        /// <summary>
        /// Accepts only existing .zip files, but the user can still edit the path in the text box
        /// afterwards, which is why OnOK checks it again.
        /// </summary>
        private void OnOpenFileDialog(object sender, EventArgs args) {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.CheckFileExists = true;
            ofd.DefaultExt = "zip";
            ofd.Filter = "zipファイル|*.zip";
            ofd.Title = "データファイル";
            if(ofd.ShowDialog(this) == DialogResult.OK) {
                _fileNameBox.Text = ofd.FileName;
            }
            ofd.Dispose();
        }

        private void OnOK(object sender, EventArgs args) {
            // Reset on every attempt so that a validation warning or an exception keeps the dialog
            // open.
            DialogResult = DialogResult.None;
            string t = this.Text;
            try {
                if(_defaultData.Checked) {
                    // Progress is shown by appending to the title; t keeps the original title so
                    // the catch can restore it.
                    this.Text = t + "  ダウンロード中...";
                    string f = DownloadShortInitialDataToTempFile();
                    this.Text = t + "\u3000展開中(数分時間がかかります)...";
                    ImportFile(f);
                    DialogResult = DialogResult.OK;
                }
                else {
                    string f = _fileNameBox.Text;
                    // An empty or missing path only produces a warning and leaves the dialog open;
                    // neither is treated as an exception.
                    if(f.Length == 0) {
                        PUtil.ShowWarningMessageBox(this, "ファイルが指定されていません");
                    }
                    else if(!File.Exists(f)) {
                        PUtil.ShowWarningMessageBox(this, "ファイルが正しくありません");
                    }
                    else {
                        ImportFile(f);
                        DialogResult = DialogResult.OK;
                    }
                }
            }
            catch(Exception ex) {
                this.Text = t;
                PUtil.ShowWarningMessageBox(this, "データの初期化に失敗しました\n" + ex.Message);
            }
        }

        /// <summary>
        /// The form is disabled during extraction and reload and re-enabled in finally, so it stays
        /// usable after a failure; exceptions propagate to OnOK.
        /// </summary>
        private void ImportFile(string filename) {
            this.Enabled = false;
            try {
                string dir = PersonalPlugin.Instance.VelnonexEnvironment.DataHomeDir;
                // Files already under DataHomeDir with the same entry names are overwritten.
                PUtil.Unzip(filename, dir, true);
                PersonalPlugin.Instance.ExecReloadDailyDataCommand();
            }
            finally {
                this.Enabled = true;
            }
        }

        private string DownloadShortInitialDataToTempFile() {
            // Concatenated without a separator, so DataHomeDir is expected to end with one.
            string tmpdir = PersonalPlugin.Instance.VelnonexEnvironment.DataHomeDir + "temp";
            if(!Directory.Exists(tmpdir))
                Directory.CreateDirectory(tmpdir);
            // The file name is fixed and opened with FileMode.Create, so each download replaces
            // the previous archive.
            string destfile = Path.Combine(tmpdir, "SD.zip");
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://www.datavendor.example/cyritia/startup/SD.zip");
            // There is no status check here: GetResponse throws on HTTP error statuses, and OnOK's
            // catch reports the error.
            HttpWebResponse res = (HttpWebResponse)req.GetResponse();
            FileStream fs = new FileStream(destfile, FileMode.Create, FileAccess.Write);
            PUtil.CopyStream(res.GetResponseStream(), fs, 16384);
            fs.Close();
            res.Close();
            return destfile;
        }

    }
}
