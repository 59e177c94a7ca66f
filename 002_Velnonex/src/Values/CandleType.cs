namespace Velnonex.Values
{
	/// <summary>
	/// Candle の型。Quote の要素型。
	/// </summary>
	public class CandleType : BObjectT
	{
		public static CandleType instance = new CandleType();

		CandleType()
			: base("Candle", new Candle().MakeNil())
		{
		}

		public override BV CreateInstance()
		{
			return new Candle();
		}

		/// <summary>
		/// 足の値をそのまま (売買の補正なしで) 返すメソッド。
		/// </summary>
		public override void RegisterFunctionsTo(FunctionLibrary lib, SystemFunctionLibrary sys)
		{
			Element(lib, "open", Candle.OpenDelegate);
			Element(lib, "high", Candle.HighDelegate);
			Element(lib, "low", Candle.LowDelegate);
			Element(lib, "close", Candle.CloseDelegate);
			Element(lib, "volume", Candle.VolumeDelegate);
			lib.DefineInternalFunction("time", instance, BT.Time, FunctionLibrary.noArg, GetTime);
			lib.DefineInternalFunction("date", instance, BT.Date, FunctionLibrary.noArg, GetDate);
		}

		static void Element(FunctionLibrary lib, string name, Candle.ElementProfile p)
		{
			lib.DefineInternalFunction(name, instance, BT.Int, FunctionLibrary.noArg,
				delegate(BV target, EvalContext extra, BV[] args, BV result) {
					((BInt)result).Value = p._delegate((Candle)target);
					return ExecResult.OK;
				});
		}

		static ExecResult GetTime(BV target, EvalContext extra, BV[] args, BV result)
		{
			((BTime)result).LetInt(((Candle)target).RawTime);
			return ExecResult.OK;
		}

		static ExecResult GetDate(BV target, EvalContext extra, BV[] args, BV result)
		{
			((BDate)result).LetInt(((Candle)target).Date);
			return ExecResult.OK;
		}
	}
}
