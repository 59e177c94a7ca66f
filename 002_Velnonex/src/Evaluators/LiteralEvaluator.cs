/*
 * Holds one constant value made at build time and returns that same object on every Eval, ignoring
 * the context; the static factories parse literal text into it.
 */
using System;
using Velnonex.Values;

namespace Velnonex.Evaluators
{
    /// <summary>
    /// リテラル評価器クラス
    /// </summary>
    public class LiteralEvaluator : Evaluator
    {
        private BV _value;  // リテラルを格納

        public LiteralEvaluator(BV value)
            : base(value.BT)
        {
            _value = value;
        }

        public BV Content { get { return _value; } }


        public override BV Eval(EvalContext context)
        {
            return _value;
        }


        public static LiteralEvaluator CreateNumber(string value)
        {
            // int.MaxValue has ten digits, so a digit string under ten characters without '.'
            // always fits an int, e.g. "123456789" is Int while "1234567890" becomes Double.
            if (value.IndexOf('.') != -1 || value.Length >= 10) {
                return new LiteralEvaluator(new BDouble(double.Parse(value)));
            }
            else {
                return new LiteralEvaluator(new BInt(int.Parse(value)));
            }
        }

        public static LiteralEvaluator CreateBool(bool value)
        {
            return new LiteralEvaluator(new BBoolean(value));
        }

        public static LiteralEvaluator CreateTime(string value)
        {
            // Time and date literals must be int strings; int.Parse throws a FormatException
            // otherwise.
            return new LiteralEvaluator(new BTime(int.Parse(value)));
        }

        public static LiteralEvaluator CreateDate(string value)
        {
            return new LiteralEvaluator(new BDate(int.Parse(value)));
        }

        public static LiteralEvaluator CreateString(string value)
        {
            return new LiteralEvaluator(new BString(value));
        }
    }
}
