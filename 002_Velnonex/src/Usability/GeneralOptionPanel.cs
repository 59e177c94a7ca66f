/*
 * Shows three check boxes for general options at fixed positions and moves their state to and from
 * a preference folder. InitUI reads, and Commit writes, the boolean items at child indexes taken
 * from FixedPreferences. The folder passed in must therefore be the one those indexes describe.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Poderosa;
using Poderosa.Preferences;
using Poderosa.Util;
using Velnonex.Environment;

namespace Velnonex.Usability {
	public class GeneralOptionPanel : Panel {
		private CheckBox _enableProxy;
		private CheckBox _askClose;
		private CheckBox _openBookmarkWithNewTab;

		public GeneralOptionPanel() {
			_enableProxy = new CheckBox();
			_enableProxy.Text = "HTTP通信にプロキシを使用する(&P)\n(プロキシの設定はInternet Explorerと共有しています)";
			_enableProxy.Size = new Size(400, 32);
			_enableProxy.Location = new Point(8, 8);

			_askClose = new CheckBox();
			_askClose.Text = string.Format("{0}を終了時に確認メッセージを表示する(&A)", VelnonexVersionInfo.APPLICATION_CAPTION); //アップデートできなくなる恐れがあるので、変なことはしない
			_askClose.Size = new Size(400, 19);
			_askClose.Location = new Point(8,44);

			_openBookmarkWithNewTab = new CheckBox();
			_openBookmarkWithNewTab.Text = "ブックマークからチャートを開くとき新しいタブを使う(&B)";
			_openBookmarkWithNewTab.Size = new Size(400,19);
			_openBookmarkWithNewTab.Location = new Point(8,68);
			// In the FX edition the bookmark option is only hidden; InitUI and Commit still read
			// and write its value.
			if (VelnonexVersionInfo.IsFXEdition)
				_openBookmarkWithNewTab.Visible = false;

			this.Controls.Add(_enableProxy);
			this.Controls.Add(_askClose);
			this.Controls.Add(_openBookmarkWithNewTab);
		}

		public void InitUI(IPreferenceFolder f) {
			FixedPreferences prefs = VelnonexRoot.FixedPreferences;
			_enableProxy.Checked = f.ChildAt(prefs.EnableWebProxyItem.Index).AsItem().AsBool().Value;
			_askClose.Checked = f.ChildAt(prefs.AskQuitItem.Index).AsItem().AsBool().Value;
			_openBookmarkWithNewTab.Checked = f.ChildAt(prefs.OpenBookMarkWithNewTabItem.Index).AsItem().AsBool().Value;
		}
		/// <summary>
		/// Writes all three values without validation and always reports success.
		/// </summary>
		public bool Commit(IPreferenceFolder f) {
			FixedPreferences prefs = VelnonexRoot.FixedPreferences;
			f.ChildAt(prefs.EnableWebProxyItem.Index).AsItem().AsBool().Value = _enableProxy.Checked;
			f.ChildAt(prefs.AskQuitItem.Index).AsItem().AsBool().Value = _askClose.Checked;
			f.ChildAt(prefs.OpenBookMarkWithNewTabItem.Index).AsItem().AsBool().Value = _openBookmarkWithNewTab.Checked;

			return true;
		}

	}
}
