using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Poderosa;
using Velnonex.Chart;
using Velnonex.Data;
using Velnonex.Environment;
using Velnonex.Forms;
using Velnonex.Values;

namespace Velnonex.Screening {
	/// <summary>
	/// スクリーニング結果の一覧。行を選ぶとその銘柄の日足チャートを開く。
	/// </summary>
	public class ScreeningResultPane : Form {
		private ScreeningResult _result;
		private Label _summaryLabel;
		private ListView _listView;

		public ScreeningResultPane(ScreeningResult result) {
			_result = result;
			ScreeningQuery query = result.Query;
			this.Text = string.Format("スクリーニング結果 - {0}  基準日 {1}", query.Title, BDate.FormatYYYYMMDD(new BDate(query.OriginDate)));

			_summaryLabel = FormUtil.CreateLabel(FormatSummary(result));
			_summaryLabel.Dock = DockStyle.Top;
			_summaryLabel.Height = 24;

			_listView = new ListView();
			_listView.Dock = DockStyle.Fill;
			_listView.FullRowSelect = true;
			_listView.GridLines = true;
			_listView.MultiSelect = false;
			_listView.HideSelection = false;
			_listView.View = View.Details;
			_listView.Columns.Add(ScreeningUtil.CreateColumnHeader("コード", 56));
			_listView.Columns.Add(ScreeningUtil.CreateColumnHeader("銘柄名", 128));
			foreach(ScreeningQuery.Column c in query.Columns) {
				ColumnHeader h = ScreeningUtil.CreateColumnHeader(c.label, 80);
				h.TextAlign = HorizontalAlignment.Right;
				_listView.Columns.Add(h);
			}

			int count = Math.Min(result.Count, MaxRows(query.CountType));
			_listView.BeginUpdate();
			for(int i=0; i<count; i++) {
				ScreeningResultItem item = result[i];
				ListViewItem li = new ListViewItem(item.StockProfile.Code);
				li.SubItems.Add(item.StockProfile.Name);
				for(int j=0; j<query.Columns.Length; j++)
					li.SubItems.Add(query.Columns[j].formatter.Format(item.Results[j]));
				li.Tag = item;
				_listView.Items.Add(li);
			}
			_listView.EndUpdate();
			_listView.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);
			_listView.MouseWheel += new MouseEventHandler(OnListMouseWheel);

			this.Controls.Add(_listView);
			this.Controls.Add(_summaryLabel);
			this.ClientSize = new Size(Math.Max(400, 200 + 80 * query.Columns.Length), 400);
		}

		private static int MaxRows(ScreeningResultCountType t) {
			switch(t) {
				case ScreeningResultCountType.Top100: return 100;
				case ScreeningResultCountType.Top50: return 50;
				case ScreeningResultCountType.Top20: return 20;
				default: return int.MaxValue;
			}
		}

		private static string FormatSummary(ScreeningResult r) {
			return string.Format("該当 {0}銘柄    データ不足 {1}  条件外 {2}  エラー {3}",
				r.Count, r.InsufficientDataStocks.Count, r.FilteredStocks.Count, r.ErrorStocks.Count);
		}

		private void OnSelectedIndexChanged(object sender, EventArgs args) {
			ListViewItem li = ScreeningUtil.GetSelectedItem(_listView);
			if(li==null)
				return;
			OpenChart(((ScreeningResultItemBase)li.Tag).StockProfile);
		}

		/// <summary>
		/// 設定でホイールを銘柄の切り替えにしているときは、選択を上下に動かす。
		/// </summary>
		private void OnListMouseWheel(object sender, MouseEventArgs args) {
			if(ScreeningPlugin.Instance.Preferences.MouseWheelOnResultPane!=MouseWheelAction.SwitchStock || _listView.Items.Count==0)
				return;
			int index = _listView.SelectedIndices.Count==0? -1 : _listView.SelectedIndices[0];
			index = Math.Max(0, Math.Min(_listView.Items.Count-1, index + (args.Delta<0? 1 : -1)));
			_listView.Items[index].Selected = true;
			_listView.EnsureVisible(index);
		}

		/// <summary>
		/// 設定の日足チャート(見つからなければ最初の日足チャート)で銘柄を開く。同じスキーマのチャートがあればそれを使う。
		/// </summary>
		public static void OpenChart(AbstractStockProfile stock) {
			try {
				ChartSchema schema = VelnonexRoot.SchemaRoot.FindStaticChartSchema(ScreeningPlugin.Instance.Preferences.ChartSchemaForScreeningResultActivation);
				if(schema==null) {
					List<ChartSchema> l = new List<ChartSchema>();
					VelnonexRoot.SchemaRoot.CollectStaticChartSchema(l);
					foreach(ChartSchema s in l) {
						if(s.ChartUnit==Quote.QuoteUnit.Daily) {
							schema = s;
							break;
						}
					}
				}
				if(schema==null)
					return;
				ChartOpenCommand comm = new ChartOpenCommand(schema, stock.Primary, ChartOpenCommand.OpenStyleT.SameSchema);
				VelnonexPlugin.Instance.CommandManager.Execute(comm, VelnonexPlugin.Instance.ActivePoderosaWindow);
			}
			catch(Exception ex) {
				RuntimeUtil.ReportException(ex);
			}
		}
	}
}
