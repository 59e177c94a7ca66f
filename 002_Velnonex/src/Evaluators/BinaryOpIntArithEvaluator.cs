/*
 * Integer arithmetic on two ints: the operator enum is kept to detect division and modulo by zero,
 * and a delegate chosen at build time performs the operation. Nil operands or a zero divisor give
 * nil; otherwise the value is written into the int result slot reserved by the base constructor
 * and that value is returned.
 */
using Velnonex.Script;
using Velnonex.Values;

namespace Velnonex.Evaluators
{
    public class BinaryOpIntArithEvaluator : BinaryOpEvaluator
    {
        public delegate int NumOp(int left, int right);

        private BinaryOperator _enumOp;
        private NumOp _operator;

        public BinaryOpIntArithEvaluator(EvaluatorBuildContext ctx,
                                            Evaluator left, Evaluator right,
                                            BinaryOperator op)
            : base(ctx, BT.Int, left, right )
        {
            _enumOp = op;
            _operator = ToOperatorDelegate(op);
        }

        public override BV Eval(EvalContext context)
        {
            BV left = _left.Eval(context);
            // A nil left returns before the right operand is evaluated.
            if (left.IsNil) { return _retType.Nil; }

            BV right = _right.Eval(context);
            if (right.IsNil) { return _retType.Nil; }

            int num_left = ((BInt)left).Value;
            int num_right = ((BInt)right).Value;

            // Checked before the delegate runs so DivOp and ModOp never see a zero divisor, e.g. 7
            // / 0 and 7 % 0 both give nil instead of throwing.
            if (num_right == 0 && (_enumOp == BinaryOperator.Divide || _enumOp == BinaryOperator.Mod)) {
                return _retType.Nil;
            }

            BInt ret = (BInt)context.Stack.GetAt(_resultLocalIndex);
            ret.Value = _operator(num_left, num_right);
            return ret;
        }

        public static int AddOp(int left, int right) { return left + right; }
        public static int SubOp(int left, int right) { return left - right; }
        public static int MulOp(int left, int right) { return left * right; }
        /// <summary>
        /// C# integer division truncates toward zero: -7 / 2 is -3 and -7 % 2 is -1, the remainder
        /// taking the sign of the left operand.
        /// </summary>
        public static int DivOp(int left, int right) { return left / right; }
        public static int ModOp(int left, int right) { return left % right; }

        public static NumOp ToOperatorDelegate(BinaryOperator op)
        {
            switch (op) {
                case BinaryOperator.Plus:
                    return new NumOp(AddOp);
                case BinaryOperator.Minus:
                    return new NumOp(SubOp);
                case BinaryOperator.Multiply:
                    return new NumOp(MulOp);
                case BinaryOperator.Divide:
                    return new NumOp(DivOp);
                case BinaryOperator.Mod:
                    return new NumOp(ModOp);
                default:
                    // Any operator other than the five arithmetic ones throws while the evaluator
                    // is being built.
                    throw new ScriptException("数値には四則演算のみです");
            }
        }
    }
}
