/*
 * Script type for a TimeAndSales, an array-like object whose elements are TickData. It supplies
 * the nil and fresh instances and registers first, last, head and tail, each of which reads
 * through TickAt or Subsequence and stores the outcome in the result value passed in.
 */
using Velnonex.Script;

namespace Velnonex.Values
{
    public class TimeAndSalesType : BArrayObjectT
    {
        TimeAndSalesType()
            : base("TimeAndSales", TickDataType.instance)
        {
            // The nil instance is an empty TimeAndSales marked by MakeNil.
            _nilInstance = new TimeAndSales().MakeNil();
        }

        public override BV CreateInstance()
        {
            return new TimeAndSales();
        }

        /// <summary>
        /// first and last are each defined twice, once with no argument and once with one int, and
        /// the engine picks by argument list. head and tail return another TimeAndSales.
        /// </summary>
        public override void RegisterFunctionsTo(FunctionLibrary lib, SystemFunctionLibrary sys)
        {
            BT tas = TimeAndSalesType.instance;

            {
                BT[] noArg = FunctionLibrary.noArg;
                lib.DefineInternalFunction("first", tas, TickDataType.instance, noArg, new BInternalExecution(FirstTickData));
                lib.DefineInternalFunction("first", tas, TickDataType.instance, FunctionLibrary.oneIntArg, new BInternalExecution(FirstTickDataN));
                lib.DefineInternalFunction("last", tas, TickDataType.instance, noArg, new BInternalExecution(LastTickData));
                lib.DefineInternalFunction("last", tas, TickDataType.instance, FunctionLibrary.oneIntArg, new BInternalExecution(LastTickDataN));
                lib.DefineInternalFunction("tail", tas, instance, FunctionLibrary.oneIntArg, new BInternalExecution(TailTickDataArray));
                lib.DefineInternalFunction("head", tas, instance, FunctionLibrary.oneIntArg, new BInternalExecution(HeadTickDataArray));
            }
        }

        static bool IsTimeAndSales(BT type)
        {
            return type == (BT)instance;
        }

        static TimeAndSales ToTimeAndSales(BV target)
        {
            return (TimeAndSales)(target);
        }

        /// <summary>
        /// Let copies the tick's fields into the result, so later changes to the result do not
        /// touch the stored tick.
        /// </summary>
        static ExecResult FirstTickData(BV target, EvalContext extra, BV[] args, BV result)
        {
            TimeAndSales tas = ToTimeAndSales(target);

            ((TickData)result).Let(tas.TickAt(0));
            return ExecResult.OK;
        }

        /// <summary>
        /// first(n) counts from the start and is zero-based, so first(0) is the same tick as
        /// first().
        /// </summary>
        static ExecResult FirstTickDataN(BV target, EvalContext extra, BV[] args, BV result)
        {
            TimeAndSales tas = ToTimeAndSales(target);
            BInt a = (BInt)(args[0]);

            ((TickData)result).Let(tas.TickAt(a.Value));
            return ExecResult.OK;
        }

        static ExecResult LastTickData(BV target, EvalContext extra, BV[] args, BV result)
        {
            TimeAndSales tas = ToTimeAndSales(target);

            ((TickData)result).Let(tas.TickAt(tas.Count - 1));
            return ExecResult.OK;
        }

        /// <summary>
        /// last(n) counts back from the end: with 10 ticks, last(0) reads index 9 and last(2) reads
        /// index 7.
        /// </summary>
        static ExecResult LastTickDataN(BV target, EvalContext extra, BV[] args, BV result)
        {
            TimeAndSales tas = ToTimeAndSales(target);
            BInt a = (BInt)(args[0]);

            ((TickData)result).Let(tas.TickAt(tas.Count -1 -a.Value));
            return ExecResult.OK;
        }

        /// <summary>
        /// Takes the last n ticks: with 10 ticks, tail(3) is Subsequence(7, 3), covering indexes 7
        /// to 9. An n greater than Count gives a negative start, which Subsequence receives
        /// unchanged.
        /// </summary>
        static ExecResult TailTickDataArray(BV target, EvalContext extra, BV[] args, BV result)
        {
            TimeAndSales s = ToTimeAndSales(target);
            BInt a = (BInt)(args[0]);

            result.Let(s.Subsequence(s.Count - a.Value, a.Value));
            return ExecResult.OK;
        }
        /// <summary>
        /// Takes the first n ticks, indexes 0 to n-1.
        /// </summary>
        static ExecResult HeadTickDataArray(BV target, EvalContext extra, BV[] args, BV result)
        {
            TimeAndSales s = ToTimeAndSales(target);
            BInt a = (BInt)(args[0]);

            result.Let(s.Subsequence(0, a.Value));
            return ExecResult.OK;
        }

        /// <summary>
        /// Created when the class is initialized; the constructor reads TickDataType.instance,
        /// which triggers that type's static constructor, so it is set before use.
        /// </summary>
        public static TimeAndSalesType instance = new TimeAndSalesType();
    }
}
