/*
 * Models one simulated trade from entry signal to close. The constructor fixes the entry side and
 * evaluates the query's entry extra columns against the signal-day context; Close or
 * CloseAndInvalidate later sets the outcome and exit side, with Close also evaluating exit extra
 * columns. Performance, pip and per-unit profit figures come from entry and exit prices with the
 * sign flipped for shorts. CheckResult decides whether a closed trade counts toward statistics,
 * and three static comparisons order results by signal date, stock code or performance.
 */
using System;
using Velnonex.Data;
using Velnonex.Values;

namespace Velnonex.Screening {
	//売買シグナル結果
	public class SignalResult : ScreeningResultItemBase {

		private readonly AutoTradingQuery _query;
		private SignalResultType _result;
		private readonly AutoTradingQuery.Strategy _strategy;
		private readonly AutoTradingQuery.Condition _entryCondition;
		private AutoTradingQuery.Condition _exitCondition;
		private double _allocationOrderValue;
		private readonly int _signalDateIndex;
		private int _volumeInUnits;
		private readonly int _signalDate;
		private readonly int _entryDate;
		private readonly int _entryPrice;
		private int _exitSignalDate;
		private int _exitDate;
		private int _exitPrice;
		private int _dateLength;
		private readonly BV[] _entryValues;
		private readonly BV[] _exitValues;
		
		public SignalResult(AutoTradingQuery query, AutoTradingQuery.Strategy strategy, AutoTradingQuery.Condition condition, AbstractStockProfile stock, int signal_date, int entry_date, int price, EvalContext context, int signal_date_index) : base(stock) {
			this._query = query;
			this._strategy = strategy;
			this._entryCondition = condition;
			this._signalDateIndex = signal_date_index;
			this._signalDate = signal_date;
			this._entryDate = entry_date;
			this._entryPrice = price;
			// Entry extra columns are evaluated now, while the context describes the signal day;
			// the exit array is only sized here and filled by Close.
			this._entryValues = new BV[query.EntryAdditionalColumns.Length];
			this._result = SignalResultType.None;

			for(int i = 0; i<this._entryValues.Length; i++) {
				BV result = null;
				BV.Let(ref result, query.EntryAdditionalColumns[i].evaluator.Eval(context));
				this._entryValues[i] = result;
			}

			this._exitValues = new BV[query.ExitAdditionalColumns.Length];
		}

		public void Close(SignalResultType result, AutoTradingQuery.Condition condition, int signal_date, int exit_date, int price, int dateLength, EvalContext context) {
			this._result = result;
			this._exitCondition = condition;
			this._exitSignalDate = signal_date;
			this._exitDate = exit_date;
			this._exitPrice = price;
			this._dateLength = dateLength;

			// With a null context the exit values stay null.
			if(context!=null) {
				for(int i = 0; i<this._exitValues.Length; i++) {
					BV evalResult = null;
					BV.Let(ref evalResult, this._query.ExitAdditionalColumns[i].evaluator.Eval(context));
					this._exitValues[i] = evalResult;
				}
			}
		}

		/// <summary>
		/// Records an outcome without setting an exit price or exit extra values; both exit dates
		/// get the same date.
		/// </summary>
		public void CloseAndInvalidate(SignalResultType result, int date) {
			this._result = result;
			this._exitSignalDate = date;
			this._exitDate = date;
		}

		

		//戦略
		public AutoTradingQuery.Strategy Strategy {
			get { return this._strategy; }
		}

		//エントリー条件
		public AutoTradingQuery.Condition EntryCondition {
			get { return this._entryCondition; }
		}
		//エグジット条件
		public AutoTradingQuery.Condition ExitCondition {
			get { return this._exitCondition; }
		}
		
		//結果
		public SignalResultType ResultType {
			get { return this._result; }
		}
		
		//決着済みかどうか
		public bool IsClosed {
			// Open while the result is still None, the value set by the constructor.
			get { return this._result != SignalResultType.None; }
		}

		//シグナル発生日のインデックス
		public int SignalDateIndex {
			get { return this._signalDateIndex; }
		}
		
		//シグナル日
		public int SignalDate {
			get { return this._signalDate; }
		}
		
		//エントリー日
		public int EntryDate {
			get { return this._entryDate; }
		}
		
		//エントリー価格
		public int EntryPrice {
			get { return this._entryPrice; }
		}
		
		//エグジットシグナル日
		public int ExitSignalDate {
			get { return this._exitSignalDate; }
		}

		//エグジット日
		public int ExitDate {
			get { return this._exitDate; }
		}
		
		//エグジット価格
		public int ExitPrice {
			get { return this._exitPrice; }
		}

		//エントリー約定代金
		public long EntryTradeAmount {
			get {
				long unit = this._stock.VolumeUnit;
				// Computed in long because unit is long; for example a unit of 100, 5 units and
				// price 2500 give 1,250,000 / 10 = 125,000.
				return (unit * this._volumeInUnits * this._entryPrice) / 10L;
			}
		}

		//決済約定代金
		public long ExitTradeAmount {
			get {
				long unit = this._stock.VolumeUnit;
				return (unit * this._volumeInUnits * this._exitPrice) / 10L;
			}
		}
		
		//エントリーからシグナルまでの期間
		public int DateLength {
			get { return this._dateLength; }
		}

		public BV[] EntryAdditionalValues {
			get { return this._entryValues; }
		}

		public BV[] ExitAdditionalValues {
			get { return this._exitValues; }
		}

		public int VolumeInUnits {
			get { return this._volumeInUnits; }
			set { this._volumeInUnits = value; }
		}

		public double AllocationOrderValue {
			get { return this._allocationOrderValue; }
			set { this._allocationOrderValue = value; }
		}

		public long GetAssetOnDate(int date) {
			Quote quote = ScreeningPlugin.Instance.DailyDataCache.Request(this._stock);
			
			// Uses the first candle on or after the date, or the last candle's close when none
			// exists.
			int index = quote.FindNearestFuture(date); //指定日以降で近い日
			int end_price = index==-1? quote.LastCandle.Close : quote.CandleAt(index).Close;

			long current_price;
			if(this._strategy.longShort==LongShort.Long) {
				 current_price = end_price;
			}
			else { //ショート
				// A short is valued by mirroring the price move around the entry: entry 1000 and
				// close 900 give 1100.
				current_price = (long)this._entryPrice + (this._entryPrice - end_price);
			}

			return current_price * this._stock.VolumeUnit * this._volumeInUnits;
		}

		//成績計算ロジックへの試験
		//不正な結果リストであればメッセージを返す
		public bool CheckResult(ref double performance, ref string message) {
			// Only Exit and Losscut can return true; for them performance is set even when the
			// check fails, while other outcomes leave it untouched.
			if(this._result==SignalResultType.Exit || this._result==SignalResultType.Losscut) {
				if(this._entryPrice == this._exitPrice) {
					message = "同値決済";
					performance = 0;
					return false;
				}
				else {
					if(this._result==SignalResultType.Exit) { //利確
						performance = RawPerformance;
						// The XOR rejects an Exit whose direction disagrees with its gain: long
						// from 100 to 90 gives true ^ false and fails, while short from 100 to 90
						// gives false ^ false and passes. The losscut check mirrors this with the
						// price comparison reversed.
						if(this._strategy.longShort == LongShort.Long ^ this._entryPrice < this._exitPrice) {
							message = "利益確定条件で損失";
							return false;
						}
						else
							return true;
					} else { //ロスカ

						performance = RawPerformance;
						if(this._strategy.longShort == LongShort.Long ^ this._entryPrice > this._exitPrice) {
							message = "ロスカット条件で利益";
							return false;
						}
						else
							return true;
					}
				}

			}
			else if(this._result==SignalResultType.Duplicated) {
				message = "利益確定・ロスカット条件が同時に発生";
				return false;
			} else if(this._result==SignalResultType.Timeout) {
				message = "規定期間経過";
				return false;
			}
			else {
				message = "結果判明前にデータ終端";
				return false;
			}
		}

		public double RawPerformance { //成績(符合が反転しない)
			get {
				// Price change over entry price, negated for shorts so a gain is positive on
				// either side: long 100 to 110 gives 0.1, short 100 to 110 gives -0.1.
				double perf = ((double)(_exitPrice - _entryPrice)) / _entryPrice;
				if(_strategy.longShort == LongShort.Short)
					perf = -perf;
				return perf;
			}
		}

		//ドル円ペア専用
		public int RawPips {
			get {
				int perf = _exitPrice - _entryPrice;
				if(_strategy.longShort == LongShort.Short)
					perf = -perf;
				return perf;
			}
		}

		//ドル円ペア以外
		public int RawProfitPerUnit{
			get {
				int perf = _exitPrice - _entryPrice;
				if(_strategy.longShort == LongShort.Short)
					perf = -perf;
				return perf;
			}
		}

		public static Comparison<SignalResult> dateComparison = delegate(SignalResult r1, SignalResult r2) {
			// Subtracting the two signal-date ints gives ascending date order.
			return r1.SignalDate - r2.SignalDate;
		};

		public static Comparison<SignalResult> stockComparison = delegate(SignalResult r1, SignalResult r2) {
			return r1.StockProfile.Code.CompareTo(r2.StockProfile.Code);
		};

		/// <summary>
		/// Pairs that both pass CheckResult sort by descending performance; if either fails, the
		/// pair is ordered by the numeric order of ResultType instead, whatever their performance.
		/// </summary>
		public static Comparison<SignalResult> performanceComparison = delegate(SignalResult r1, SignalResult r2) {
			double perf1 = 0, perf2 = 0;
			string msg1 = "", msg2 = "";
			bool v1= r1.CheckResult(ref perf1, ref msg1);
			bool v2 = r2.CheckResult(ref perf2, ref msg2);
			if(v1 && v2) { //両方とも結果が正当だったらパフォーマンスを比較して終了
				return perf2.CompareTo(perf1);
			}

			//結果が正当でないものが混じっていればcompilletedかどうかで比較
			return r1.ResultType.CompareTo(r2.ResultType);
		};


	}
}
