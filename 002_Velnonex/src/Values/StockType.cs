/*
 * Defines the singleton script type Stock and registers its functions, each of which reads from
 * the StockRef target and returns Nil when it holds no stock. One StockProperties object, created
 * with the type in the static constructor, answers all market checks. Two price functions, yobine
 * and toRealPrice, take no Stock target and work on a price argument instead.
 */
using System;
using Velnonex.Data;

namespace Velnonex.Values
{
    public class StockType : BObjectT
    {
        public static StockType instance;
        /// <summary>
        /// Shared by every GetMarket call and created once in the static constructor.
        /// </summary>
        static StockProperties _stockProperties;

        StockType()
            : base("Stock", new StockRef())
        {
        }

        public override BV CreateInstance()
        {
            return new StockRef();
        }

        static StockType()
        {
            instance = new StockType();
            _stockProperties = new StockProperties();
        }

        public override void RegisterFunctionsTo(FunctionLibrary lib, SystemFunctionLibrary sys)
        {
            BT t = instance;
            lib.DefineInternalFunction("code", t, BT.String, FunctionLibrary.noArg, GetCode);
            lib.DefineInternalFunction("name", t, BT.String, FunctionLibrary.noArg, GetName);
            lib.DefineInternalFunction("market", t, BT.Bool, new BT[] { BT.String }, GetMarket);
            lib.DefineInternalFunction("unit", t, BT.Int, FunctionLibrary.noArg, GetVolumeUnit);
            lib.DefineInternalFunction("taisyaku", t, BT.Bool, FunctionLibrary.noArg, GetTaisyaku);
            // Registered with a null target type, unlike the functions above; toRealPrice has int
            // and double overloads that share one implementation.
            lib.DefineInternalFunction("yobine", null, BT.Int, new BT[] { BT.Int }, GetYobine);
            lib.DefineInternalFunction("toRealPrice", null, BT.Double, new BT[] { BT.Int }, ToRealPrice);
            lib.DefineInternalFunction("toRealPrice", null, BT.Double, new BT[] { BT.Double }, ToRealPrice);
        }

        static bool IsStock(BT target)
        {
            return target == instance;
        }

        static ExecResult GetCode(BV target, EvalContext extra, BV[] args, BV result)
        {
            StockRef s = (StockRef)target;
            if (s.IsNil)
            {
                return ExecResult.Nil;
            }
            ((BString)result).Value = s.Stock.Profile.Code;
            return ExecResult.OK;
        }

        static ExecResult GetName(BV target, EvalContext extra, BV[] args, BV result)
        {
            StockRef s = (StockRef)target;
            if (s.IsNil)
            {
                return ExecResult.Nil;
            }
            ((BString)result).Value = s.Stock.Profile.Name;
            return ExecResult.OK;
        }

        /// <summary>
        /// Nil when either the stock or the market string is nil; otherwise
        /// StockProperties.CheckMarket gives the answer.
        /// </summary>
        static ExecResult GetMarket(BV target, EvalContext extra, BV[] args, BV result)
        {
            StockRef s = (StockRef)target;
            BString str = (BString)args[0];
            if (s.IsNil || str.IsNil)
            {
                return ExecResult.Nil;
            }
            ((BBoolean)result).Value = _stockProperties.CheckMarket(s.Stock, str.Value);
            return ExecResult.OK;
        }

        static ExecResult GetVolumeUnit(BV target, EvalContext extra, BV[] args, BV result)
        {
            StockRef s = (StockRef)target;
            if (s.IsNil)
            {
                return ExecResult.Nil;
            }

            ((BInt)result).Value = s.Stock.VolumeUnit;
            return ExecResult.OK;
        }

        /// <summary>
        /// True when the stock's flags include the Taisyaku bit.
        /// </summary>
        static ExecResult GetTaisyaku(BV target, EvalContext extra, BV[] args, BV result)
        {
            StockRef s = (StockRef)target;
            if (s.IsNil)
            {
                return ExecResult.Nil;
            }

            ((BBoolean)result).Value = (s.Stock.StockFlags & Data.StockFlags.Taisyaku) != 0;
            return ExecResult.OK;
        }

        /// <summary>
        /// Returns MarketUtil.YobineIncrement(value) minus value itself, or Nil when the argument
        /// is nil.
        /// </summary>
        static ExecResult GetYobine(BV target, EvalContext extra, BV[] args, BV result)
        {
            BInt value = args[0] as BInt;
            if (value.IsNil)
            {
                return ExecResult.Nil;
            }
            ((BInt)result).Value = Velnonex.Data.MarketUtil.YobineIncrement(value.Value) - value.Value;
            return ExecResult.OK;
        }

        static ExecResult ToRealPrice(BV target, EvalContext extra, BV[] args, BV result)
        {
            // Converts with the context's current stock, not a target. With no current stock, or
            // one that holds none, the input comes back unchanged as a double. Example:
            // toRealPrice(1500) with no current stock gives 1500.0.
            StockRef s = extra.CurrentStock;
            double val;
            BV arg = args[0];
            if (arg.IsNil)
            {
                return ExecResult.Nil;
            }
            // An int argument is widened to double, so both overloads go through the same
            // conversion.
            if (arg is BInt)
            {
                val = ((BInt)arg).Value;
            }
            else
            {
                val = ((BDouble)arg).Value;
            }

            if (s != null && s.Stock != null)
            {
                val = s.Stock.Profile.ToRealPriceD(val);
            }
            ((BDouble)result).Value = val;
            return ExecResult.OK;
        }
    }
}
