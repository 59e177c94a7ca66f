using System;
using System.Collections.Generic;
using System.Threading;
using Velnonex.Data;
using Velnonex.Values;

namespace Velnonex.Screening {
	/// <summary>
	/// 一銘柄の実行結果。
	/// </summary>
	public enum ExecuteBrandResult {
		Succeeded,
		Ignored,
		Filtered,
		InsufficientData,
		Stop
	}

	/// <summary>
	/// 全銘柄を走査する実行の共通部分。派生クラスがクエリを持ち、ExecuteMainで走査する。
	/// </summary>
	public abstract class ScreeningExecutorBase {
		protected List<AbstractStockProfile> _insufficientDataStocks;
		protected List<AbstractStockProfile> _filteredStocks;
		protected List<AbstractStockProfile> _errorStocks;
		protected IScreeningProgressNotifier _progressNotifier;

		private static bool _functionRegistered;

		public ScreeningExecutorBase() {
			_insufficientDataStocks = new List<AbstractStockProfile>();
			_filteredStocks = new List<AbstractStockProfile>();
			_errorStocks = new List<AbstractStockProfile>();
		}

		protected abstract void ExecuteMain();

		/// <summary>
		/// 実行する。通知先があれば完了・失敗・中断を知らせ、失敗はfalseで返す。通知先がなければ例外はそのまま出る。
		/// </summary>
		public bool Execute(IScreeningProgressNotifier notifier) {
			_insufficientDataStocks.Clear();
			_filteredStocks.Clear();
			_errorStocks.Clear();
			_progressNotifier = notifier;
			if(notifier==null) {
				ExecuteMain();
				return true;
			}
			try {
				ExecuteMain();
				notifier.OnComplete();
				return true;
			}
			catch(ThreadAbortException) {
				notifier.OnAbort();
				return false;
			}
			catch(Exception ex) {
				notifier.OnFail(ex.Message);
				return false;
			}
		}

		protected int GetTargetStockCount() {
			return VelnonexRoot.GlobalStockCollection.Count;
		}

		protected IEnumerable<AbstractStockProfile> GetStockEnumerable() {
			// 走査中に一覧が変わってもよいように写しを返す
			return new List<AbstractStockProfile>(VelnonexRoot.GlobalStockCollection);
		}

		/// <summary>
		/// 静的フィルタで対象外ならtrue。
		/// </summary>
		protected bool ExcludesByStaticFilter(BasicStockProfile prof, ScreeningQueryBase query) {
			switch(query.StaticFilter) {
				case ScreeningFilterType.Nikkei225:
					return (prof.Flags & StockProfileFlags.Nikkei225)==0;
				case ScreeningFilterType.Seibu:
					return !(prof.Primary.Market==StockExchange.T && prof.Primary.MarketSubType==StockExchangeSubType.Ichibu);
				case ScreeningFilterType.AllCurrencies:
					return !prof.IsCurrency;
				default:
					return false;
			}
		}

		/// <summary>
		/// スクリーニングで使う関数を登録する。何度呼んでもよい。
		/// refbrand("コード") はその銘柄の日足(評価中の日付まで)、index("コード") は指数の日中データ。
		/// </summary>
		public static void RegisterFunctions() {
			if(!_functionRegistered) {
				FunctionLibrary lib = VelnonexRoot.Functions.BuiltIn;
				lib.DefineInternalFunction("refbrand", null, QuoteType.instance, new BT[]{BT.String}, new BInternalExecution(RefBrand));
				lib.DefineInternalFunction("index", null, IntraDayTradeType.instance, new BT[]{BT.String}, new BInternalExecution(Index));
				_functionRegistered = true;
			}
		}

		private static ExecResult RefBrand(BV target, EvalContext extra, BV[] args, BV result) {
			AbstractStockProfile prof = VelnonexRoot.GlobalStockCollection.FindExact(((BString)args[0]).Value);
			if(prof==null)
				return ExecResult.Nil;
			Quote q = ScreeningPlugin.Instance.DailyDataCache.Request(prof);
			if(q==null || q.Count==0)
				return ExecResult.Nil;

			// 評価中の足の日付(なければ評価日)より後の足は見せない
			int limit = int.MaxValue;
			Quote current = extra.ContextValue as Quote;
			if(current!=null && current.Count>0)
				limit = current.LastCandle.RawTime;
			else if(extra.CurrentDate!=null)
				limit = extra.CurrentDate.AsInt();
			int n = q.Count;
			while(n>0 && q.CandleAt(n-1).RawTime>limit)
				n--;
			if(n==0)
				return ExecResult.Nil;
			((SubseqQuote)result).Set(q, 0, n);
			return ExecResult.OK;
		}

		private static ExecResult Index(BV target, EvalContext extra, BV[] args, BV result) {
			string code = ((BString)args[0]).Value;
			// コードを集めるだけの評価ではデータを読まない
			if(extra.EvalSpecial_CodeCollector!=null) {
				extra.EvalSpecial_CodeCollector.AddIndex(code);
				return ExecResult.Nil;
			}
			MarketIndex index = VelnonexRoot.GlobalStockCollection.FindExact(code) as MarketIndex;
			if(index==null)
				return ExecResult.Nil;
			IntraDayTrade trade = VelnonexRoot.IntraDayTradeProvider.Lookup(index.Primary);
			if(trade==null)
				return ExecResult.Nil;
			((IntraDayTradeRef)result).Value = trade;
			return ExecResult.OK;
		}
	}
}
