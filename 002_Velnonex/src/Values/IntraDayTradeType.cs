using Velnonex.Data;

namespace Velnonex.Values
{
	/// <summary>
	/// Script type "IntraDayTrade" with IntraDayTradeRef values: the stock, its fixed minute
	/// candles, its time and sales and its current price.
	/// </summary>
	public class IntraDayTradeType : BObjectT
	{
		public static IntraDayTradeType instance = new IntraDayTradeType();

		IntraDayTradeType()
			: base("IntraDayTrade", new IntraDayTradeRef())
		{
		}

		public override BV CreateInstance()
		{
			return new IntraDayTradeRef();
		}

		public override void RegisterFunctionsTo(FunctionLibrary lib, SystemFunctionLibrary sys)
		{
			BT t = instance;
			lib.DefineInternalFunction("stock", t, StockType.instance, FunctionLibrary.noArg, GetStock);
			lib.DefineInternalFunction("minutely", t, QuoteType.instance, FunctionLibrary.noArg, GetMinutely);
			lib.DefineInternalFunction("timeAndSales", t, TimeAndSalesType.instance, FunctionLibrary.noArg, GetTimeAndSales);
			lib.DefineInternalFunction("price", t, BT.Int, FunctionLibrary.noArg, GetPrice);
		}

		static ExecResult GetStock(BV target, EvalContext extra, BV[] args, BV result)
		{
			IntraDayTrade d = ((IntraDayTradeRef)target).Value;
			if (d == null)
				return ExecResult.Nil;
			((StockRef)result).Stock = d.Stock;
			return ExecResult.OK;
		}

		static ExecResult GetMinutely(BV target, EvalContext extra, BV[] args, BV result)
		{
			IntraDayTrade d = ((IntraDayTradeRef)target).Value;
			if (d == null)
				return ExecResult.Nil;
			((SubseqQuote)result).Set(d.Minutely);
			return ExecResult.OK;
		}

		static ExecResult GetTimeAndSales(BV target, EvalContext extra, BV[] args, BV result)
		{
			IntraDayTrade d = ((IntraDayTradeRef)target).Value;
			if (d == null)
				return ExecResult.Nil;
			result.Let(d.TimeAndSales);
			return ExecResult.OK;
		}

		static ExecResult GetPrice(BV target, EvalContext extra, BV[] args, BV result)
		{
			IntraDayTrade d = ((IntraDayTradeRef)target).Value;
			return d == null ? ExecResult.Nil : CurrentPrice(d.CurrentPriceInfo, result);
		}

		/// <summary>
		/// まだ約定がなければ nil。
		/// </summary>
		internal static ExecResult CurrentPrice(CurrentPriceInfo info, BV result)
		{
			if (info.CurrentPrice.IsEmpty)
				return ExecResult.Nil;
			((BInt)result).Value = info.CurrentPrice.Value;
			return ExecResult.OK;
		}
	}
}
