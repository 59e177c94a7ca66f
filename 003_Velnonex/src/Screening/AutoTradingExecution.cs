using System;
using System.Collections.Generic;
using System.IO;
using Velnonex.Data;
using Velnonex.Values;

namespace Velnonex.Screening {
	/// <summary>
	/// 自動売買検証の本体。対象期間の取引日ごとに、保有中の銘柄の手仕舞い条件とそれ以外の銘柄の仕掛け条件を
	/// その日の終値の時点で評価し、条件の種類に応じて当日終値か翌日の価格で売買する。
	/// 条件は成立した日までの日足で評価する。手仕舞いの評価は仕掛けの翌日から。一銘柄の建玉はひとつまで。
	/// </summary>
	public class AutoTradingExecution : ScreeningExecutorBase {
		private class StockEntry {
			public AbstractStockProfile prof;
			public Quote quote;
			public int index; //当日の足の位置、なければ-1
		}

		//翌日に約定させる注文
		private class Pending {
			public StockEntry stock;
			public AutoTradingQuery.Strategy strategy;
			public AutoTradingQuery.Condition condition;
			public SignalResult position; //手仕舞いのときの建玉
			public SignalResultType exitType;
			public int signalDate;
			public int signalIndex;
			public int limitPrice;
			public double orderValue;
			public EvalContext context;
		}

		private AutoTradingQuery _query;
		private AutoTradingResult _result;
		private IAutoTradingSignalFilter _signalFilter;
		private List<int> _limitEntryDates;
		private TextWriter _log;

		private List<StockEntry> _stocks;
		private AutoTradingPortfolio _portfolio;
		private Dictionary<SignalResult, int> _entryIndex;
		private List<Pending> _pendingEntries;
		private List<Pending> _pendingExits;
		private long _cash;
		private long _releasedCash; //翌日から使える手仕舞い代金
		private int _signalCount;

		private List<SignalResult> _todayEntries;
		private List<SignalResult> _todayExits;
		private List<SignalResult> _todayFiltered;

		public AutoTradingExecution(AutoTradingQuery query) {
			_query = query;
		}

		public AutoTradingQuery Query {
			get { return _query; }
		}
		public AutoTradingResult Result {
			get { return _result; }
		}

		/// <summary>
		/// 指定すると、仕掛けの条件はこの日付(yyyymmdd)にだけ評価する。
		/// </summary>
		public void SetLimitEntryDates(List<int> dates) {
			_limitEntryDates = dates;
		}

		public void Run() {
			Execute(null);
		}

		protected override void ExecuteMain() {
			_result = new AutoTradingResult(_query);
			_result.Comparison = SignalResult.dateComparison;
			_portfolio = new AutoTradingPortfolio();
			_entryIndex = new Dictionary<SignalResult, int>();
			_pendingEntries = new List<Pending>();
			_pendingExits = new List<Pending>();
			_cash = _query.InitialCash;
			_signalCount = 0;

			if(!ScreeningPlugin.Instance.DailyDataCache.CheckUpdated())
				ScreeningPlugin.Instance.DailyDataCache.BuildQuoteBase(_progressNotifier);

			SetupSignalFilter();
			CollectStocks();
			List<int> dates = CollectDates();

			if(_query.InitialPositions!=null) {
				foreach(SignalResult sr in _query.InitialPositions) {
					_portfolio.Add(sr);
					StockEntry se = FindStock(sr.StockProfile);
					_entryIndex[sr] = se==null? 0 : se.quote.FindNearestFuture(sr.EntryDate);
				}
			}

			OpenLog();
			try {
				if(_progressNotifier!=null)
					_progressNotifier.InitProgress("実行しています", dates.Count);
				for(int i=0; i<dates.Count; i++) {
					RunDay(dates[i], i==dates.Count-1);
					if(_progressNotifier!=null)
						_progressNotifier.OnProgress(i);
					if(_query.LimitSignalCount>0 && _signalCount>=_query.LimitSignalCount) {
						_result.HasTooManyResults = true;
						break;
					}
				}
				Finish(dates.Count==0? _query.LastDate : dates[dates.Count-1]);
			}
			finally {
				if(_log!=null)
					_log.Close();
			}
		}

		private void SetupSignalFilter() {
			_signalFilter = null;
			AutoTradingSchema schema = _query.SourceSchema;
			if(schema==null || schema.customSignalFilter.IsOmitted)
				return;
			_signalFilter = (IAutoTradingSignalFilter)BUtil.CreateObjectFromName(typeof(AutoTradingExecution), schema.customSignalFilter.Value);
			_signalFilter.StartAutoTrading(_query, schema.customSignalFilterParameter.ParseOptionalString(""));
		}

		private void CollectStocks() {
			_stocks = new List<StockEntry>();
			IEnumerable<AbstractStockProfile> targets = _query.TargetStockProfile!=null? new AbstractStockProfile[]{_query.TargetStockProfile} : GetStockEnumerable();
			foreach(AbstractStockProfile prof in targets) {
				BasicStockProfile bp = prof as BasicStockProfile;
				if(_query.TargetStockProfile==null) {
					if(bp==null || (bp.Primary.StockFlags & StockFlags.Obsolete)!=0 || ExcludesByStaticFilter(bp, _query))
						continue;
				}
				Quote q = null;
				try {
					q = ScreeningPlugin.Instance.DailyDataCache.Request(prof);
				}
				catch(Exception) {
					_errorStocks.Add(prof);
					continue;
				}
				if(q==null || q.Count==0) {
					_insufficientDataStocks.Add(prof);
					continue;
				}
				//キャッシュは直近の足だけなので、期間の初めに届くまで伸ばす
				while(q.CandleAt(0).RawTime>_query.OriginDate && ScreeningPlugin.Instance.DailyDataCache.ExtendDataIfPossible(prof, ref q)) { }
				StockEntry se = new StockEntry();
				se.prof = prof;
				se.quote = q;
				se.index = -1;
				_stocks.Add(se);
			}
		}

		private List<int> CollectDates() {
			List<int> dates = new List<int>();
			MarketCalendar cal = _query.MarketCalendar;
			int d = _query.OriginDate;
			if(!MarketUtil.IsMarketOpenDate(cal, d))
				d = MarketUtil.NextMarketOpenDate(cal, d);
			while(d<=_query.LastDate) {
				dates.Add(d);
				d = MarketUtil.NextMarketOpenDate(cal, d);
			}
			return dates;
		}

		private StockEntry FindStock(AbstractStockProfile prof) {
			foreach(StockEntry se in _stocks) {
				if(se.prof==prof)
					return se;
			}
			return null;
		}

		private void RunDay(int date, bool lastDay) {
			_todayEntries = new List<SignalResult>();
			_todayExits = new List<SignalResult>();
			_todayFiltered = new List<SignalResult>();

			foreach(StockEntry se in _stocks)
				se.index = se.quote.FindExactly(date);

			FillPendingExits(date);
			FillEntries(date, TakePendingEntriesFilledToday(date));

			EvaluateExits(date, lastDay);
			EvaluateEntries(date, lastDay);

			_cash += _releasedCash;
			_releasedCash = 0;
			long asset = _cash;
			foreach(SignalResult sr in _portfolio.ToSignalResultList())
				asset += PositionValue(sr, ClosePriceOn(sr.StockProfile, date));
			_result.GenerateDailyResult(date, _cash, asset, _todayEntries.ToArray(), _todayExits.ToArray(), _todayFiltered.ToArray());
		}

		#region 約定
		private void FillPendingExits(int date) {
			foreach(Pending p in new List<Pending>(_pendingExits)) {
				if(p.stock.index<0)
					continue; //その日の足がなければ次の足まで待つ
				_pendingExits.Remove(p);
				Candle c = p.stock.quote.CandleAt(p.stock.index);
				int price;
				if(!FillPrice(p, c, IsBuy(p.strategy, false), out price)) {
					Log(date, "手仕舞い不成立", p.position, price);
					continue;
				}
				ClosePosition(p.position, p.exitType, p.condition, p.signalDate, date, price, p.stock.index, p.context, p.strategy);
			}
		}

		private List<Pending> TakePendingEntriesFilledToday(int date) {
			List<Pending> today = new List<Pending>();
			foreach(Pending p in new List<Pending>(_pendingEntries)) {
				if(p.stock.index<0)
					continue;
				_pendingEntries.Remove(p);
				today.Add(p);
			}
			return today;
		}

		/// <summary>
		/// 約定した仕掛けを選別して資金を割り当てる。選別の式があればその値の順に、limitCount件まで。
		/// </summary>
		private void FillEntries(int date, List<Pending> orders) {
			List<KeyValuePair<Pending, SignalResult>> fills = new List<KeyValuePair<Pending, SignalResult>>();
			foreach(Pending p in orders) {
				int price;
				if(p.condition.type==ConditionType.TodayClose) {
					price = p.stock.quote.CandleAt(p.stock.index).Close;
				}
				else if(!FillPrice(p, p.stock.quote.CandleAt(p.stock.index), IsBuy(p.strategy, true), out price)) {
					Log(date, "仕掛け不成立 " + p.stock.prof.Code, null, price);
					continue;
				}
				SignalResult sr = new SignalResult(_query, p.strategy, p.condition, p.stock.prof, p.signalDate, date, price, p.context, p.signalIndex);
				sr.AllocationOrderValue = p.orderValue;
				_signalCount++;
				if(_signalFilter!=null && !_signalFilter.QueryPassNewSignal(sr, _result)) {
					_todayFiltered.Add(sr);
					continue;
				}
				fills.Add(new KeyValuePair<Pending, SignalResult>(p, sr));
			}

			AutoTradingQuery.SignalSelector sel = _query.signalSelector;
			if(sel!=null && sel.evaluator!=null) {
				fills.Sort(delegate(KeyValuePair<Pending, SignalResult> a, KeyValuePair<Pending, SignalResult> b) {
					int r = a.Value.AllocationOrderValue.CompareTo(b.Value.AllocationOrderValue);
					return sel.descending? -r : r;
				});
			}
			List<SignalResult> list = new List<SignalResult>();
			foreach(KeyValuePair<Pending, SignalResult> f in fills)
				list.Add(f.Value);
			if(_signalFilter!=null)
				_signalFilter.ModifyNewSignalSet(this, list);

			int limit = (sel==null || sel.evaluator==null)? int.MaxValue : sel.limitCount;
			long asset = CurrentAsset();
			int accepted = 0;
			foreach(SignalResult sr in list) {
				if(accepted>=limit || !Allocate(sr, asset)) {
					_todayFiltered.Add(sr);
					Log(date, "仕掛け見送り", sr, sr.EntryPrice);
					continue;
				}
				accepted++;
				StockEntry se = FindStock(sr.StockProfile);
				_entryIndex[sr] = se.index;
				_portfolio.Add(sr);
				_todayEntries.Add(sr);
				_cash -= sr.EntryTradeAmount;
				Log(date, "仕掛け", sr, sr.EntryPrice);
			}
		}

		/// <summary>
		/// 資金に上限がなければ1単位。あれば min(現金, 資産×maxAllocation) で買える単位数で、資産×minAllocationに満たなければ見送る。
		/// </summary>
		private bool Allocate(SignalResult sr, long asset) {
			if(_query.HasUnlimitedCash) {
				sr.VolumeInUnits = 1;
				return true;
			}
			AutoTradingQuery.SignalSelector sel = _query.signalSelector;
			double maxAlloc = sel==null? 1 : sel.maxAllocation;
			double minAlloc = sel==null? 0 : sel.minAllocation;
			long perUnit = Math.Max(1L, (long)sr.StockProfile.VolumeUnit * sr.EntryPrice / 10L);
			double budget = Math.Min((double)_cash, asset * maxAlloc);
			long units = (long)(budget / perUnit);
			if(units<=0 || units * perUnit < asset * minAlloc)
				return false;
			sr.VolumeInUnits = (int)Math.Min(units, int.MaxValue);
			return true;
		}

		/// <summary>
		/// 翌日の足での約定価格。指値・逆指値・寄指は届かなければfalse。
		/// </summary>
		private static bool FillPrice(Pending p, Candle c, bool buy, out int price) {
			int limit = p.limitPrice;
			switch(p.condition.type) {
				case ConditionType.TomorrowClose:
					price = c.Close;
					return true;
				case ConditionType.Sashine: //買いは指値以下、売りは指値以上で
					if(buy) {
						price = Math.Min(c.Open, limit);
						return c.Low<=limit;
					}
					price = Math.Max(c.Open, limit);
					return c.High>=limit;
				case ConditionType.Gyakusashine: //買いは指値以上、売りは指値以下になったら
					if(buy) {
						price = Math.Max(c.Open, limit);
						return c.High>=limit;
					}
					price = Math.Min(c.Open, limit);
					return c.Low<=limit;
				case ConditionType.Yorisashi: //寄付きが指値より有利なときだけ
					price = c.Open;
					return buy? c.Open<=limit : c.Open>=limit;
				default:
					price = c.Open;
					return true;
			}
		}

		// ロングの仕掛け・ショートの手仕舞いが買い
		private static bool IsBuy(AutoTradingQuery.Strategy s, bool entry) {
			return (s.longShort==LongShort.Long)==entry;
		}
		#endregion

		#region 手仕舞い
		private void EvaluateExits(int date, bool lastDay) {
			foreach(SignalResult sr in _portfolio.ToSignalResultList()) {
				if(sr.EntryDate>=date || HasPendingExit(sr))
					continue;
				StockEntry se = FindStock(sr.StockProfile);
				if(se==null || se.index<0)
					continue;
				AutoTradingQuery.Strategy s = sr.Strategy;
				int idx = se.index;
				int dayCount = idx - _entryIndex[sr];
				//entry()はclose()と同じ円単位で(足の価格は0.1円単位)
				AutoTradingEvalContext ctx = new AutoTradingEvalContext(new SubseqQuote(se.quote, 0, idx+1), sr.EntryPrice / 10, dayCount);
				ctx.CurrentStock = new StockRef(se.prof.Primary);
				ctx.UnderBacktest = true;

				AutoTradingQuery.Condition lc = FirstTrue(s.losscut, ctx);
				AutoTradingQuery.Condition ex = FirstTrue(s.exit, ctx);
				AutoTradingQuery.Condition cond = null;
				SignalResultType type = SignalResultType.None;
				if(lc!=null && ex!=null) {
					if(s.exitAndLosscutConflictRule==AutoTradingQuery.ExitAndLosscutConflictRule.Exit) {
						cond = ex; type = SignalResultType.Exit;
					}
					else if(s.exitAndLosscutConflictRule==AutoTradingQuery.ExitAndLosscutConflictRule.Losscut) {
						cond = lc; type = SignalResultType.Losscut;
					}
					else {
						cond = lc; type = SignalResultType.Duplicated;
					}
				}
				else if(lc!=null) {
					cond = lc; type = SignalResultType.Losscut;
				}
				else if(ex!=null) {
					cond = ex; type = SignalResultType.Exit;
				}

				int close = se.quote.CandleAt(idx).Close;
				if(cond==null) {
					if(s.maxDayCountAction!=AutoTradingQuery.MaxDayCountActionT.Ignore && dayCount>=s.maxDayCount) {
						if(s.maxDayCountAction==AutoTradingQuery.MaxDayCountActionT.Timeout)
							type = SignalResultType.Timeout;
						else //利益が出ていれば利確、でなければロスカット
							type = (s.longShort==LongShort.Long? close>=sr.EntryPrice : close<=sr.EntryPrice)? SignalResultType.Exit : SignalResultType.Losscut;
						ClosePosition(sr, type, null, date, date, close, idx, ctx, s);
					}
					continue;
				}

				if(lastDay)
					AddLastDateSignal(type, sr);
				if(cond.type==ConditionType.TodayClose) {
					ClosePosition(sr, type, cond, date, date, close, idx, ctx, s);
				}
				else {
					Pending p = new Pending();
					p.stock = se;
					p.strategy = s;
					p.condition = cond;
					p.position = sr;
					p.exitType = type;
					p.signalDate = date;
					p.signalIndex = idx;
					p.limitPrice = EvalPrice(cond.sashine, ctx);
					p.context = ctx;
					_pendingExits.Add(p);
				}
			}
		}

		private bool HasPendingExit(SignalResult sr) {
			foreach(Pending p in _pendingExits) {
				if(p.position==sr)
					return true;
			}
			return false;
		}

		private void ClosePosition(SignalResult sr, SignalResultType type, AutoTradingQuery.Condition cond, int signalDate, int exitDate, int price, int exitIndex, EvalContext ctx, AutoTradingQuery.Strategy s) {
			sr.Close(type, cond, signalDate, exitDate, price, exitIndex - _entryIndex[sr], ctx);
			_portfolio.Remove(sr);
			long amount = PositionValue(sr, price);
			if(s.tomorrowOpenClosing==AutoTradingQuery.TomorrowOpenClosing.CashIsAvailableForTomorrowSignals)
				_cash += amount;
			else
				_releasedCash += amount;
			_todayExits.Add(sr);
			_result.AddResult(sr);
			Log(exitDate, type.ToString(), sr, price);
		}

		private void AddLastDateSignal(SignalResultType type, SignalResult sr) {
			if(type==SignalResultType.Exit)
				_result.LastDateSignals.exits.Add(sr);
			else if(type==SignalResultType.Losscut)
				_result.LastDateSignals.losscuts.Add(sr);
			else if(type==SignalResultType.Duplicated)
				_result.LastDateSignals.duplicates.Add(sr);
		}
		#endregion

		#region 仕掛け
		private void EvaluateEntries(int date, bool lastDay) {
			if(_limitEntryDates!=null && !_limitEntryDates.Contains(date))
				return;
			List<Pending> todayClose = new List<Pending>();
			foreach(StockEntry se in _stocks) {
				if(se.index<0 || _portfolio.FindByStock(se.prof)!=null || HasPendingEntry(se))
					continue;
				EvalContext ctx = new EvalContext(new SubseqQuote(se.quote, 0, se.index+1));
				ctx.CurrentStock = new StockRef(se.prof.Primary);
				ctx.UnderBacktest = true;
				if(_query.Filter!=null && !IsTrue(_query.Filter.Eval(ctx)))
					continue;

				foreach(AutoTradingQuery.Strategy s in _query.Strategies) {
					AutoTradingQuery.Condition cond = FirstTrue(s.entry, ctx);
					if(cond==null)
						continue;
					Pending p = new Pending();
					p.stock = se;
					p.strategy = s;
					p.condition = cond;
					p.signalDate = date;
					p.signalIndex = se.index;
					p.limitPrice = EvalPrice(cond.sashine, ctx);
					p.context = ctx;
					AutoTradingQuery.SignalSelector sel = _query.signalSelector;
					if(sel!=null && sel.evaluator!=null)
						p.orderValue = ScreeningUtil.BVToDouble(sel.evaluator.Eval(ctx));

					if(lastDay)
						_result.LastDateSignals.entries.Add(new SignalResult(_query, s, cond, se.prof, date, 0, se.quote.CandleAt(se.index).Close, ctx, se.index));
					if(cond.type==ConditionType.TodayClose)
						todayClose.Add(p);
					else if(!lastDay)
						_pendingEntries.Add(p);
					break;
				}
			}
			if(todayClose.Count>0)
				FillEntries(date, todayClose);
		}

		private bool HasPendingEntry(StockEntry se) {
			foreach(Pending p in _pendingEntries) {
				if(p.stock==se)
					return true;
			}
			return false;
		}
		#endregion

		/// <summary>
		/// 期間の終わりに残った建玉は、最終日の終値で資産に数えてから「結果判明前にデータ終端」にする。
		/// </summary>
		private void Finish(int lastDate) {
			_cash += _releasedCash;
			_releasedCash = 0;
			List<SignalResult> open = _portfolio.ToSignalResultList();
			long asset = _cash;
			foreach(SignalResult sr in open) {
				asset += PositionValue(sr, ClosePriceOn(sr.StockProfile, lastDate));
				sr.CloseAndInvalidate(SignalResultType.EndOfData, lastDate);
				_result.AddResult(sr);
			}
			_result.SetFinalAsset(_cash, asset, open.ToArray());
			_result.SetExcludedStocks(_insufficientDataStocks, _filteredStocks, _errorStocks);
			_result.CalcResults();
		}

		#region 評価の補助
		private static AutoTradingQuery.Condition FirstTrue(List<AutoTradingQuery.Condition> conds, EvalContext ctx) {
			foreach(AutoTradingQuery.Condition c in conds) {
				if(IsTrue(c.condition.Eval(ctx)))
					return c;
			}
			return null;
		}

		// nilは不成立
		private static bool IsTrue(BV v) {
			return !v.IsNil && ((BBoolean)v).Value;
		}

		// 式の値は円、指値は足と同じ0.1円単位
		private static int EvalPrice(StandAloneEvaluator e, EvalContext ctx) {
			if(e==null)
				return 0;
			return (int)Math.Round(ScreeningUtil.BVToDouble(e.Eval(ctx)) * 10);
		}

		private int ClosePriceOn(AbstractStockProfile prof, int date) {
			StockEntry se = FindStock(prof);
			if(se==null)
				return 0;
			int n = se.quote.Count;
			while(n>1 && se.quote.CandleAt(n-1).RawTime>date)
				n--;
			return se.quote.CandleAt(n-1).Close;
		}

		/// <summary>
		/// 建玉の時価。ショートは仕掛け値を中心に値動きを反転させる(約定代金と同じく価格×単元×単位数/10)。
		/// </summary>
		private static long PositionValue(SignalResult sr, int price) {
			long p = sr.Strategy.longShort==LongShort.Long? price : 2L * sr.EntryPrice - price;
			return (long)sr.StockProfile.VolumeUnit * sr.VolumeInUnits * p / 10L;
		}

		private long CurrentAsset() {
			long asset = _cash;
			foreach(SignalResult sr in _portfolio.ToSignalResultList()) {
				StockEntry se = FindStock(sr.StockProfile);
				int price = (se!=null && se.index>=0)? se.quote.CandleAt(se.index).Open : sr.EntryPrice;
				asset += PositionValue(sr, price);
			}
			return asset;
		}
		#endregion

		#region 詳細ログ
		private void OpenLog() {
			_log = null;
			ScreeningPreferences pref = ScreeningPlugin.Instance.Preferences;
			if(pref==null || !pref.EnableAutoTradingVerboseLog || pref.AutoTradingVerboseLogFileName.Length==0)
				return;
			_log = new StreamWriter(pref.AutoTradingVerboseLogFileName, false);
			_log.WriteLine("{0} {1}-{2}", _query.Title, _query.OriginDate, _query.LastDate);
		}

		private void Log(int date, string what, SignalResult sr, int price) {
			if(_log==null)
				return;
			_log.WriteLine("{0},{1},{2},{3},{4}", date, what, sr==null? "" : sr.StockProfile.Code, price, _cash);
		}
		#endregion
	}
}
