using Velnonex.Data;

namespace Velnonex.Values
{
	/// <summary>
	/// Script type "LightIntraDayTrade" with LightIntraDayTradeRef values: the stock and its
	/// current price.
	/// </summary>
	public class LightIntraDayTradeType : BObjectT
	{
		public static LightIntraDayTradeType instance = new LightIntraDayTradeType();

		LightIntraDayTradeType()
			: base("LightIntraDayTrade", new LightIntraDayTradeRef())
		{
		}

		public override BV CreateInstance()
		{
			return new LightIntraDayTradeRef();
		}

		public override void RegisterFunctionsTo(FunctionLibrary lib, SystemFunctionLibrary sys)
		{
			BT t = instance;
			lib.DefineInternalFunction("stock", t, StockType.instance, FunctionLibrary.noArg, GetStock);
			lib.DefineInternalFunction("price", t, BT.Int, FunctionLibrary.noArg, GetPrice);
		}

		static ExecResult GetStock(BV target, EvalContext extra, BV[] args, BV result)
		{
			LightIntraDayTrade d = ((LightIntraDayTradeRef)target).Value;
			if (d == null)
				return ExecResult.Nil;
			((StockRef)result).Stock = d.Stock;
			return ExecResult.OK;
		}

		static ExecResult GetPrice(BV target, EvalContext extra, BV[] args, BV result)
		{
			LightIntraDayTrade d = ((LightIntraDayTradeRef)target).Value;
			return d == null ? ExecResult.Nil : IntraDayTradeType.CurrentPrice(d.CurrentPriceInfo, result);
		}
	}
}
