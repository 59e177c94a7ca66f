/*
 * Exposes a trade's entry price and a day count to screening expressions. RegisterFunctions adds
 * two no-argument Int built-ins, entry and daycount, to the shared built-in library, guarded by a
 * static flag so it runs once per process. At evaluation time each built-in reads its value from
 * the AutoTradingEvalContext passed in.
 */
using Velnonex.Values;
using Velnonex.Data;
using Sod = Brarevan.Sod;

namespace Velnonex.Screening {
	//価格および%特化型のEvalContext拡張。
	class AutoTradingEvalContext : EvalContext {
		private readonly int _entryPrice;
		private readonly int _dateCount;
		private static bool _functionRegistered;

		public AutoTradingEvalContext(Quote quote, int entryPrice, int dateCount) : base(quote) {
			this._entryPrice = entryPrice;
			this._dateCount = dateCount;
		}

		//一括実行前に呼んでください
		public static void RegisterFunctions() {
			if(!_functionRegistered) {
				FunctionLibrary lib = VelnonexRoot.Functions.BuiltIn;
				lib.DefineInternalFunction("entry", null, BT.Int, FunctionLibrary.noArg, new BInternalExecution(GetEntryPrice));
				lib.DefineInternalFunction("daycount", null, BT.Int, FunctionLibrary.noArg, new BInternalExecution(GetDayCount));
				_functionRegistered = true;
			}
		}

		/// <summary>
		/// Fails with InvalidEvalContext when evaluated under a plain EvalContext, because the
		/// value lives only on this subclass.
		/// </summary>
		private static ExecResult GetEntryPrice(BV target, EvalContext extra, BV[] args, BV result) {
			AutoTradingEvalContext context = extra as AutoTradingEvalContext;
			if(context==null) return ExecResult.InvalidEvalContext;
			((BInt)result).Value = context._entryPrice;
			return ExecResult.OK;
		}

		private static ExecResult GetDayCount(BV target, EvalContext extra, BV[] args, BV result) {
			AutoTradingEvalContext context = extra as AutoTradingEvalContext;
			if(context==null) return ExecResult.InvalidEvalContext;
			((BInt)result).Value = context._dateCount;
			return ExecResult.OK;
		}

	}
}
