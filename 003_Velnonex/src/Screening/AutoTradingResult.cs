/*
 * Collects the signal results of one auto-trading run and turns them into statistics.
 * GenerateDailyResult appends a DateTag for each simulated day, AddResult adds each signal, and
 * SetFinalAsset records the final cash, asset and positions. CalcResults then fills the public
 * statistic fields in two passes, averages first and spreads second. When the query asks for term
 * statistics, days and trades are also grouped into yearly or monthly TermStats holding
 * end-of-term assets and best and worst trades.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Velnonex.Values;

namespace Velnonex.Screening {
	public class AutoTradingResult : ScreeningResultBase<SignalResult> {
		private readonly AutoTradingQuery _query;
		private readonly List<DateTag> _dateTags;	//日付ごとの状態
		private bool _overflow;

		//以下は最終日の値

		private long _lastCash;
		private long _lastAsset;
		private readonly LastDateSignalT _lastDateSignals;
		private SignalResult[] _lastPositions;

		//ソートに使う比較操作
		private Comparison<SignalResult> _comparison;

		//平均トレード期間
		public double _avgTradeLength;
		//勝ちトレードの数
		public int _exitCount;
		//負けトレードの数
		public int _losscutCount;
		//トレードに結果が出なかった数
		public int _invalidCount;
		//合計トレード回数(勝ち負け含む、結果判明分のみ)
		public int _totalCount;
		/// <summary>
		/// Sums of positive profits and of the magnitude of non-positive ones, in pips for FX
		/// builds and price units otherwise, scaled by volume unless cash is unlimited.
		/// </summary>
		public long _totalProfit;
		public long _totalLosscut;
		//アベレージパフォーマンス勝ち分
		public double _avgExit;
		//標準偏差勝ち分
		public double _sdevExit;
		//平均トレード期間勝ち分
		public double _avgExitTradeLength;
		//アベレージパフォーマンス負け分
		public double _avgLosscut;
		//標準偏差負け分
		public double _sdevLosscut;
		//平均トレード期間負け分
		public double _avgLosscutTradeLength;
		//アベレージパフォーマンス
		public double _avgPerformance;
		//総パフォーマンス
		public double _totalPerformance;
		public SignalResult _maxExit;
		public SignalResult _maxLosscut;

		//以下はオプション
		private readonly List<TermStats> _termStats;
		
		public AutoTradingResult(AutoTradingQuery q) : base() {
			this._query = q;
			this._dateTags = new List<DateTag>();
			this._lastDateSignals = new LastDateSignalT();
			// The term list exists only when term statistics are requested; otherwise it stays
			// null and GetTermStats returns null.
			if(q.TermStats!=AutoTradingQuery.TermStatsType.Nothing) {
				this._termStats = new List<TermStats>();
			} 
		}



		/// <summary>
		/// Null until a caller sets the Comparison property.
		/// </summary>
		protected override Comparison<SignalResult> GetSortComparison() {
			return this._comparison;
		}

		public AutoTradingQuery Query { get {return this._query;} }

		public List<DateTag> DateTags { get {return this._dateTags; } }

		//最終日の状態
		public DateTag LastDateTag {
			get {
				// Throws when no day has been recorded yet, since the index Count - 1 is then -1.
				return this._dateTags[this._dateTags.Count - 1];
			}
		}

		/// <summary>
		/// 最終日に対して成立したエントリー・エグジット・ロスカット・デュプリケートの条件の一覧。
		/// </summary>
		public LastDateSignalT LastDateSignals {
			get { return this._lastDateSignals; }
		}

		public IEnumerable<TermStats> GetTermStats() { return this._termStats; }

		public bool HasTooManyResults { get {return this._overflow;} set {this._overflow = value;} }

		public Comparison<SignalResult> Comparison {
			get { return this._comparison; }
			set {this._comparison = value;}
		}


		public void GenerateDailyResult(int date, long cash, long asset, SignalResult[] entries, SignalResult[] exits, SignalResult[] filtered_entries) {
			DateTag tag = new DateTag();
			tag.date = date;
			tag.cash = cash;
			tag.asset = asset;
			tag.entries = entries;
			tag.exits = exits;
			tag.filtered_entries = filtered_entries;
			this._dateTags.Add(tag);

			// Each day's asset overwrites the term's value, so after all days a term holds the
			// asset of its last recorded day.
			if(this._query.TermStats!=AutoTradingQuery.TermStatsType.Nothing) {
				TermStats term = GetOrCreateTermStats(date);
				term.asset = asset;
			}
		}

		public override void AddResult(SignalResult item) { 
			base.AddResult(item);

			if(this._query.TermStats!=AutoTradingQuery.TermStatsType.Nothing) {
				if(item.ResultType==SignalResultType.Exit || item.ResultType==SignalResultType.Losscut) {
					// Trades are filed under the term of their entry date, not their exit date,
					// and ranked by the raw price ratio even in FX builds.
					TermStats term = GetOrCreateTermStats(item.EntryDate);
					double performance = item.RawPerformance;
					if(term.bestTrade==null || term.bestTrade.RawPerformance < performance)
						term.bestTrade = item;

					if(term.worstTrade==null || term.worstTrade.RawPerformance > performance)
						term.worstTrade = item;
				}
			}
		}

		public void SetFinalAsset(long cash, long asset, SignalResult[] last_positions) {
			_lastCash = cash;
			_lastAsset = asset;
			_lastPositions = last_positions;
		}

		public void CalcResults() {
			// Phase2 needs the averages Phase1 stores; both add to the fields without resetting
			// them, so the totals assume CalcResults runs once.
			Phase1();
			Phase2();
		}

		private void Phase1() {
			int winDayCounter = 0;
			int winCounter = 0;
			int loseDayCounter = 0;
			double sumPerfWin = 0;
			double sumPerfLose = 0;
			// Start at the extremes so the first exit and the first losscut replace them and set
			// _maxExit and _maxLosscut.
			double maxPerfWin = double.MinValue;
			double maxPerfLose = double.MaxValue;
			string message = "";

			bool isFX = Velnonex.VelnonexVersionInfo.IsFXEdition;


			for(int i=0; i<this.Count; i++) {
				SignalResult result = this[i];
				double performance = 0;
				// Results failing CheckResult, such as timeouts, duplicates or equal-price exits,
				// count only as invalid.
				if(result.CheckResult(ref performance, ref message)) {
					int profit;
					if(isFX) {
						// In FX builds the performance used for averages is the pip difference,
						// replacing the price ratio from CheckResult.
						profit = result.RawPips;
						performance = profit;
					} else {
						profit = result.RawProfitPerUnit;
					}

					if(!_query.HasUnlimitedCash) {
						profit = profit * result.VolumeInUnits;
					}

					if(profit > 0) {
						this._totalProfit += profit;
					} else {
						this._totalLosscut -= profit;
					}
					

					if(result.ResultType==SignalResultType.Exit) {
						// winDayCounter sums the lengths of both exits and losscuts for the
						// overall average, while winCounter and loseDayCounter keep each side:
						// exits of 3 and 5 days and a losscut of 4 give an overall 12/3 = 4, an
						// exit average of 8/2 = 4 and a losscut average of 4.
						winDayCounter += result.DateLength;
						winCounter += result.DateLength;
						_totalCount ++;
						_exitCount ++;
						sumPerfWin += performance;
						_totalPerformance += performance;
						if(performance > maxPerfWin) {
							maxPerfWin = performance;
							this._maxExit = result;
						}
					}
					else if(result.ResultType==SignalResultType.Losscut) {
						loseDayCounter += result.DateLength;
						winDayCounter += result.DateLength;
						_totalCount ++;
						_losscutCount ++;
						sumPerfLose += performance;
						_totalPerformance += performance;
						if(performance < maxPerfLose) {
							maxPerfLose = performance;
							this._maxLosscut = result;
						}
					}
				}
				else
					_invalidCount ++;
			}

			// Each average stays zero when its count is zero, avoiding a division by zero.
			if(_totalCount!=0) {
				this._avgTradeLength = (double)winDayCounter / _totalCount;
			}

			if(_exitCount!=0) {
				this._avgExit = sumPerfWin/ _exitCount;
			}

			if(_losscutCount!=0) {
				this._avgLosscut = sumPerfLose/ _losscutCount;
			}

			if(_exitCount!=0) {
				this._avgExitTradeLength = (double)winCounter / _exitCount;
			}

			if(_losscutCount!=0) {
				this._avgLosscutTradeLength = (double)loseDayCounter / _losscutCount;
			}

			if(_totalCount!=0) {
				this._avgPerformance = _totalPerformance/ _totalCount;
			}
		}

		private void Phase2() {
			double stdevWin = 0;
			double stdevLose = 0;
			double stddevTotal = 0;
			bool isFX = Velnonex.VelnonexVersionInfo.IsFXEdition;
			string message = "";

			for(int i=0; i<this.Count; i++) {
				SignalResult result = this[i];
				double performance = 0;
				if(result.CheckResult(ref performance, ref message)) {
					if(isFX) {
						performance = result.RawPips;
					}

					if(result.ResultType==SignalResultType.Exit) {
						double diff = performance - _avgExit;
						stdevWin += diff * diff;
						diff = performance - _avgPerformance;
						stddevTotal += diff * diff;
					}
					else if(result.ResultType==SignalResultType.Losscut) {
						double diff = performance - _avgLosscut;
						stdevLose += diff * diff;
						diff = performance - _avgPerformance;
						stddevTotal += diff * diff;
					}
				}
			}

			if(_exitCount!=0) {
				// Population standard deviation around Phase1's average, dividing by the count:
				// exits of 0.1 and 0.3 average 0.2, squared deviations sum to 0.02, and
				// sqrt(0.02/2) = 0.1.
				_sdevExit = Math.Sqrt(stdevWin/ _exitCount);
			}

			if(_losscutCount!=0) {
				_sdevLosscut = Math.Sqrt(stdevLose/ _losscutCount);
			}


		}

		//成績集計のKeyとなるオブジェクトの取得
		private TermStats GetOrCreateTermStats(int date) {
			// The list index is the distance in terms from the query's origin date. A new entry is
			// appended at the end, so list position matches that distance only when terms are
			// reached one after another from the origin.
			int originOfs = GetDateOffset(this._query.OriginDate);
			int stockOfs = GetDateOffset(date);

			int index = stockOfs-originOfs;
			if(this._termStats.Count > index)
				return _termStats[index];

			TermStats newObj = new TermStats();
			newObj.startDate = date;
			_termStats.Add(newObj);
			return newObj;
		}

		private int GetDateOffset(int date) {
			// Yearly offsets take the int divided by 10000 as the year; monthly offsets number
			// months continuously, so Year 10 Month 12 gives 131 and Year 11 Month 1 gives 132,
			// one apart across the year boundary.
			if(this._query.TermStats==AutoTradingQuery.TermStatsType.Yearly)
				return date / 10000;
			else {
				BDate bd = new BDate(date);
				return bd.Year*12 + bd.Month - 1;
			}
		}



		/// <summary>
		/// One simulated day's cash, total asset and the signals entered, exited and filtered out
		/// that day.
		/// </summary>
		public class DateTag {
			public int date;
			public long asset;
			public long cash;
			public SignalResult[] entries;
			public SignalResult[] exits;
			public SignalResult[] filtered_entries;
		}

		//あらゆる条件に対して起こったことをすべて書いておく
		public class LastDateSignalT {
			public readonly List<SignalResult> entries;
			public readonly List<SignalResult> exits;
			public readonly List<SignalResult> losscuts;
			public readonly List<SignalResult> duplicates;
			
			public LastDateSignalT() {
				this.entries = new List<SignalResult>();
				this.exits = new List<SignalResult>();
				this.losscuts = new List<SignalResult>();
				this.duplicates = new List<SignalResult>();
			}
		}

		/// <summary>
		/// One year or month of statistics: its first recorded date, best and worst trades by raw
		/// performance, and the last asset recorded in it.
		/// </summary>
		public class TermStats {
			public int startDate;
			public SignalResult bestTrade;
			public SignalResult worstTrade;
			public long asset;
		}


	}

	
}
