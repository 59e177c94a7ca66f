using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using Velnonex.Forms;
using Velnonex.Values;

namespace Velnonex.Screening {
	/// <summary>
	/// 自動売買検証の結果。取引の一覧、集計、日ごとの資産、期間別の成績、最終日のシグナルをタブで見せる。
	/// 取引の行を選ぶとその銘柄のチャートを開く。一覧の見出しのクリックで日付・銘柄・成績の順に並べ替える。
	/// </summary>
	internal class AutoTradingResultPane : Form {
		private AutoTradingResult _result;
		private AutoTradingQuery _query;
		private TabControl _tab;
		private ListView _tradeList;

		public AutoTradingResultPane(AutoTradingResult result) {
			_result = result;
			_query = result.Query;
			this.Text = string.Format("自動売買検証結果 - {0}  {1}-{2}", _query.Title,
				BDate.FormatYYYYMMDD(new BDate(_query.OriginDate)), BDate.FormatYYYYMMDD(new BDate(_query.LastDate)));

			_tradeList = CreateListView();
			_tradeList.ColumnClick += new ColumnClickEventHandler(OnTradeColumnClick);
			_tradeList.SelectedIndexChanged += new EventHandler(OnTradeSelected);
			FillTradeList();

			TextBox summary = new TextBox();
			summary.Multiline = true;
			summary.ReadOnly = true;
			summary.ScrollBars = ScrollBars.Vertical;
			summary.Dock = DockStyle.Fill;
			summary.Text = FormatSummary();

			_tab = new TabControl();
			_tab.Dock = DockStyle.Fill;
			AddPage("取引一覧", _tradeList);
			AddPage("集計", summary);
			AddPage("資産推移", CreateDateList());
			if(result.GetTermStats()!=null)
				AddPage("期間別", CreateTermList());
			AddPage("最終日のシグナル", CreateLastDateList());
			this.Controls.Add(_tab);
			this.ClientSize = new Size(760, 440);
		}

		private void AddPage(string title, Control c) {
			TabPage p = new TabPage(title);
			p.Controls.Add(c);
			_tab.TabPages.Add(p);
		}

		private static ListView CreateListView() {
			ListView lv = new ListView();
			lv.Dock = DockStyle.Fill;
			lv.FullRowSelect = true;
			lv.GridLines = true;
			lv.MultiSelect = false;
			lv.HideSelection = false;
			lv.View = View.Details;
			return lv;
		}

		#region 取引一覧
		private void FillTradeList() {
			bool byCondition = ScreeningPlugin.Instance.Preferences.AutoTradingDateDisplay==AutoTradingDateDisplay.Condition;
			ListView lv = _tradeList;
			lv.Columns.Clear();
			lv.Columns.Add(ScreeningUtil.CreateColumnHeader("銘柄", 120));
			lv.Columns.Add(ScreeningUtil.CreateColumnHeader("売買", 40));
			lv.Columns.Add(ScreeningUtil.CreateColumnHeader(byCondition? "仕掛け条件成立日" : "仕掛け日", 80));
			lv.Columns.Add(ScreeningUtil.CreateColumnHeader("仕掛け値", 64));
			lv.Columns.Add(ScreeningUtil.CreateColumnHeader(byCondition? "手仕舞い条件成立日" : "手仕舞い日", 80));
			lv.Columns.Add(ScreeningUtil.CreateColumnHeader("手仕舞い値", 64));
			lv.Columns.Add(ScreeningUtil.CreateColumnHeader("結果", 96));
			lv.Columns.Add(ScreeningUtil.CreateColumnHeader("成績", 72));
			lv.Columns.Add(ScreeningUtil.CreateColumnHeader("日数", 40));
			foreach(AutoTradingQuery.Column c in _query.EntryAdditionalColumns)
				lv.Columns.Add(ScreeningUtil.CreateColumnHeader(c.label, 64));
			foreach(AutoTradingQuery.Column c in _query.ExitAdditionalColumns)
				lv.Columns.Add(ScreeningUtil.CreateColumnHeader(c.label, 64));

			lv.BeginUpdate();
			lv.Items.Clear();
			for(int i=0; i<_result.Count; i++) {
				SignalResult sr = _result[i];
				double perf = 0;
				string message = "";
				bool valid = sr.CheckResult(ref perf, ref message);
				ListViewItem li = new ListViewItem(string.Format("{0} {1}", sr.StockProfile.Code, sr.StockProfile.Name));
				li.SubItems.Add(sr.Strategy.longShort==LongShort.Long? "買" : "売");
				li.SubItems.Add(FormatDate(byCondition? sr.SignalDate : sr.EntryDate));
				li.SubItems.Add(sr.StockProfile.ToRealPriceD(sr.EntryPrice).ToString("0.##")); //内部の値段を円に直す
				bool closed = sr.ResultType!=SignalResultType.None && sr.ResultType!=SignalResultType.EndOfData;
				li.SubItems.Add(closed? FormatDate(byCondition? sr.ExitSignalDate : sr.ExitDate) : "");
				li.SubItems.Add(closed? sr.StockProfile.ToRealPriceD(sr.ExitPrice).ToString("0.##") : "");
				li.SubItems.Add(valid? (sr.ResultType==SignalResultType.Exit? "利益確定" : "ロスカット") : message);
				li.SubItems.Add(closed? FormatPerformance(sr) : "");
				li.SubItems.Add(closed? sr.DateLength.ToString() : "");
				for(int j=0; j<_query.EntryAdditionalColumns.Length; j++)
					li.SubItems.Add(_query.EntryAdditionalColumns[j].formatter.Format(sr.EntryAdditionalValues[j]));
				for(int j=0; j<_query.ExitAdditionalColumns.Length; j++)
					li.SubItems.Add(_query.ExitAdditionalColumns[j].formatter.Format(sr.ExitAdditionalValues[j]));
				li.Tag = sr;
				lv.Items.Add(li);
			}
			lv.EndUpdate();
		}

		private string FormatPerformance(SignalResult sr) {
			if(_query.ResultDisplayStyle==AutoTradingQuery.ResultDisplayStyleT.Price)
				return sr.StockProfile.ToRealPriceD(sr.RawProfitPerUnit).ToString("+0.##;-0.##;0");
			return (sr.RawPerformance * 100).ToString("+0.00;-0.00;0.00") + "%";
		}

		private static string FormatDate(int date) {
			return date==0? "" : BDate.FormatYYYYMMDD(new BDate(date));
		}

		// 銘柄の列は銘柄順、成績の列は成績順、それ以外は日付順
		private void OnTradeColumnClick(object sender, ColumnClickEventArgs args) {
			if(args.Column==0)
				_result.Comparison = SignalResult.stockComparison;
			else if(args.Column==6 || args.Column==7)
				_result.Comparison = SignalResult.performanceComparison;
			else
				_result.Comparison = SignalResult.dateComparison;
			_result.Sort();
			FillTradeList();
		}

		private void OnTradeSelected(object sender, EventArgs args) {
			ListViewItem li = ScreeningUtil.GetSelectedItem(_tradeList);
			if(li!=null)
				ScreeningResultPane.OpenChart(((SignalResult)li.Tag).StockProfile);
		}
		#endregion

		private string FormatSummary() {
			AutoTradingResult r = _result;
			bool isFX = VelnonexVersionInfo.IsFXEdition;
			StringBuilder b = new StringBuilder();
			b.AppendFormat("売買ルール: {0}\r\n", _query.Title);
			b.AppendFormat("期間: {0} - {1}\r\n\r\n", FormatDate(_query.OriginDate), FormatDate(_query.LastDate));
			b.AppendFormat("取引回数(結果判明分): {0}  (利益確定 {1} / ロスカット {2})  結果が出なかった取引: {3}\r\n", r._totalCount, r._exitCount, r._losscutCount, r._invalidCount);
			if(r._totalCount>0)
				b.AppendFormat("勝率: {0:F2}%\r\n", 100.0 * r._exitCount / r._totalCount);
			b.AppendFormat("平均成績: {0}  総成績: {1}\r\n", FormatPerf(r._avgPerformance, isFX), FormatPerf(r._totalPerformance, isFX));
			b.AppendFormat("利益確定の平均: {0}  標準偏差: {1}  平均期間: {2:F1}日\r\n", FormatPerf(r._avgExit, isFX), FormatPerf(r._sdevExit, isFX), r._avgExitTradeLength);
			b.AppendFormat("ロスカットの平均: {0}  標準偏差: {1}  平均期間: {2:F1}日\r\n", FormatPerf(r._avgLosscut, isFX), FormatPerf(r._sdevLosscut, isFX), r._avgLosscutTradeLength);
			b.AppendFormat("平均取引期間: {0:F1}日\r\n", r._avgTradeLength);
			b.AppendFormat("利益合計: {0}  損失合計: {1}  差引: {2}\r\n", r._totalProfit / 10.0, r._totalLosscut / 10.0, (r._totalProfit - r._totalLosscut) / 10.0); //価格は1/10円単位
			if(r._maxExit!=null)
				b.AppendFormat("最大の利益: {0} {1} {2}\r\n", r._maxExit.StockProfile.Code, FormatDate(r._maxExit.EntryDate), FormatPerformance(r._maxExit));
			if(r._maxLosscut!=null)
				b.AppendFormat("最大の損失: {0} {1} {2}\r\n", r._maxLosscut.StockProfile.Code, FormatDate(r._maxLosscut.EntryDate), FormatPerformance(r._maxLosscut));
			if(r.DateTags.Count>0)
				b.AppendFormat("\r\n最終日の現金: {0}  資産: {1}\r\n", r.LastDateTag.cash, r.LastDateTag.asset);
			if(r.HasTooManyResults)
				b.Append("\r\nシグナルの数が上限に達したので検証を打ち切りました\r\n");
			return b.ToString();
		}

		private static string FormatPerf(double v, bool isFX) {
			return isFX? v.ToString("F1") + "pips" : (v * 100).ToString("F2") + "%";
		}

		private ListView CreateDateList() {
			ListView lv = CreateListView();
			lv.Columns.Add(ScreeningUtil.CreateColumnHeader("日付", 80));
			lv.Columns.Add(ScreeningUtil.CreateColumnHeader("現金", 96));
			lv.Columns.Add(ScreeningUtil.CreateColumnHeader("資産", 96));
			lv.Columns.Add(ScreeningUtil.CreateColumnHeader("仕掛け", 48));
			lv.Columns.Add(ScreeningUtil.CreateColumnHeader("手仕舞い", 56));
			lv.Columns.Add(ScreeningUtil.CreateColumnHeader("見送り", 48));
			lv.BeginUpdate();
			foreach(AutoTradingResult.DateTag t in _result.DateTags) {
				ListViewItem li = new ListViewItem(FormatDate(t.date));
				li.SubItems.Add(t.cash.ToString());
				li.SubItems.Add(t.asset.ToString());
				li.SubItems.Add(t.entries.Length.ToString());
				li.SubItems.Add(t.exits.Length.ToString());
				li.SubItems.Add(t.filtered_entries.Length.ToString());
				lv.Items.Add(li);
			}
			lv.EndUpdate();
			return lv;
		}

		private ListView CreateTermList() {
			ListView lv = CreateListView();
			lv.Columns.Add(ScreeningUtil.CreateColumnHeader("開始日", 80));
			lv.Columns.Add(ScreeningUtil.CreateColumnHeader("資産", 96));
			lv.Columns.Add(ScreeningUtil.CreateColumnHeader("最良の取引", 160));
			lv.Columns.Add(ScreeningUtil.CreateColumnHeader("最悪の取引", 160));
			foreach(AutoTradingResult.TermStats t in _result.GetTermStats()) {
				ListViewItem li = new ListViewItem(FormatDate(t.startDate));
				li.SubItems.Add(t.asset.ToString());
				li.SubItems.Add(t.bestTrade==null? "" : t.bestTrade.StockProfile.Code + " " + FormatPerformance(t.bestTrade));
				li.SubItems.Add(t.worstTrade==null? "" : t.worstTrade.StockProfile.Code + " " + FormatPerformance(t.worstTrade));
				lv.Items.Add(li);
			}
			return lv;
		}

		private ListView CreateLastDateList() {
			ListView lv = CreateListView();
			lv.Columns.Add(ScreeningUtil.CreateColumnHeader("種類", 80));
			lv.Columns.Add(ScreeningUtil.CreateColumnHeader("銘柄", 160));
			lv.Columns.Add(ScreeningUtil.CreateColumnHeader("条件", 240));
			AutoTradingResult.LastDateSignalT s = _result.LastDateSignals;
			AddSignals(lv, "仕掛け", s.entries, true);
			AddSignals(lv, "利益確定", s.exits, false);
			AddSignals(lv, "ロスカット", s.losscuts, false);
			AddSignals(lv, "同時成立", s.duplicates, false);
			return lv;
		}

		private static void AddSignals(ListView lv, string kind, List<SignalResult> list, bool entry) {
			foreach(SignalResult sr in list) {
				ListViewItem li = new ListViewItem(kind);
				li.SubItems.Add(string.Format("{0} {1}", sr.StockProfile.Code, sr.StockProfile.Name));
				AutoTradingQuery.Condition c = entry? sr.EntryCondition : sr.ExitCondition;
				li.SubItems.Add(c==null? "" : c.label);
				lv.Items.Add(li);
			}
		}
	}
}
