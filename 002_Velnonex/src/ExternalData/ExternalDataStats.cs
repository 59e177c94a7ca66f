/*
 * Modal dialog showing one row per external data host, with the host's description and a status of
 * either no data or the last date and element count. It also has a button that resets all hosts.
 * Rows are built from ProviderHosts in order, and the status labels are kept in the same order so
 * that later refreshes can update them by position.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Poderosa;
using Poderosa.Plugins;

using Velnonex.Data;
using Velnonex.Forms;

namespace Velnonex.ExternalData {
	public class ExternalDataStats : Form {
		private Label[] _statusTexts;
		private Button _okButton;
		private Button _updateAllButton;

		public ExternalDataStats() {
			FormUtil.AdjustStyleForModalDialog(this);
			Text = "スクリーニング/売買検証用外部データ";

			_updateAllButton = new Button();
			_updateAllButton.Text = "すべて更新";
			_updateAllButton.Click += new EventHandler(OnUpdateAll);

			_okButton = FormUtil.CreateOKButton();
			_okButton.Click += new EventHandler(OnOK);
			int top = 8;
			List<Label> statusTextList = new List<Label>();
			// With no hosts, a notice replaces the rows and updating is disabled.
			if (ExternalDataPlugin.Instance.ProviderHosts.Count == 0) {
				_updateAllButton.Enabled = false;
				Label label = FormUtil.CreateLabelVT("有効な外部データソースはありません。\nこれは各種オーダーメイドサービス専用の機能です");
				label.Size = new Size(300, 48);
				label.Location = new Point(8, top);
				Controls.Add(label);
				top += 64;

			}
			else {
				foreach (ExternalDataHostBase host in ExternalDataPlugin.Instance.ProviderHosts) {
					Label desc = FormUtil.CreateLabelVT(host.Description);
					desc.Size = new Size(96, 19);
					desc.Location = new Point(8, top);
					Label status = FormUtil.CreateLabelVT(FormatStatusText(host));
					status.Size = new Size(192, 19);
					status.Location = new Point(104, top);
					Controls.Add(desc);
					Controls.Add(status);
					top += 32;
					statusTextList.Add(status);
				}
			}
			// Worked size: with two hosts, top ends at 72, so the buttons sit at y 72 and the
			// client height is 104.
			_updateAllButton.Location = new Point(128, top);
			_okButton.Location = new Point(216, top);
			Controls.Add(_updateAllButton);
			Controls.Add(_okButton);

			ClientSize = new Size(304, top + 32);

			_statusTexts = statusTextList.ToArray();
		}

		private void OnOK(object sender, EventArgs args) {
			Close();
		}
		private void OnUpdateAll(object sender, EventArgs args) {
			try {
				_updateAllButton.Enabled = false;
				// The callback refreshes every status label on each progress notification.
				ExternalDataPlugin.Instance.ResetAll(delegate(ExternalDataHostBase dh, string msg) {
					UpdateStatusTexts();
				});
				_updateAllButton.Enabled = true;
				BUtil.ShowInformationMessageBox("更新が完了しました");
				UpdateStatusTexts();
			}
			catch (Exception ex) {
				RuntimeUtil.ReportException(ex);
			}
		}
		/// <summary>
		/// Relies on ProviderHosts having the same count and order as when the dialog was built.
		/// </summary>
		private void UpdateStatusTexts() {
			int i = 0;
			foreach (ExternalDataHostBase host in ExternalDataPlugin.Instance.ProviderHosts) {
				_statusTexts[i++].Text = FormatStatusText(host);
			}
		}


		/// <summary>
		/// Zero elements give the no-data text; otherwise the text shows the last data date in
		/// YYMMDD form and the total element count.
		/// </summary>
		private string FormatStatusText(ExternalDataHostBase host) {
			if (host.ElementCount == 0) return "データなし";
			else return string.Format("{0}まで取得済(全{1}件)", Velnonex.Values.BDate.FormatYYMMDD(host.LastDataDate), host.ElementCount);
		}

	}
}
