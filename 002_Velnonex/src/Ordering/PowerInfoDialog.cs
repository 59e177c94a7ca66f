using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Poderosa;
using Velnonex.Forms;

namespace Velnonex.Ordering {
	/// <summary>
	/// 余力情報: the buying power of the account as the broker reports it, one line a figure. 更新
	/// asks again.
	/// </summary>
	public class PowerInfoDialog : Form {
		private ListView _list;
		private Button _refreshButton;
		private Button _closeButton;

		public PowerInfoDialog(Form mainForm) {
			Text = "余力情報";
			Owner = mainForm;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;

			_list = new ListView();
			_list.View = View.Details;
			_list.FullRowSelect = true;
			_list.Columns.Add("項目", 160);
			_list.Columns.Add("金額", 120, HorizontalAlignment.Right);
			_list.Location = new Point(8, 8);
			_list.Size = new Size(296, 200);

			_refreshButton = FormUtil.CreateTextButton("更新(&R)", delegate(object sender, EventArgs args) { RefreshContent(); });
			_refreshButton.Location = new Point(144, 216);
			_refreshButton.Size = new Size(76, 24);
			_closeButton = FormUtil.CreateTextButton("閉じる", delegate(object sender, EventArgs args) { Close(); });
			_closeButton.Location = new Point(228, 216);
			_closeButton.Size = new Size(76, 24);

			ClientSize = new Size(312, 248);
			Controls.AddRange(new Control[] { _list, _refreshButton, _closeButton });
			CancelButton = _closeButton;
			FormUtil.AdjustStyleForModelessFixedDialog(this, mainForm);
		}

		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			RefreshContent();
		}

		private void RefreshContent() {
			try {
				_list.Items.Clear();
				foreach(KeyValuePair<string, long> p in VelnonexRoot.OrderDataProvider.GetPowerInfo())
					_list.Items.Add(new ListViewItem(new string[] { p.Key, p.Value.ToString("N0") + "円" }));
			}
			catch(Exception ex) {
				RuntimeUtil.ReportException(ex);
			}
		}
	}
}
