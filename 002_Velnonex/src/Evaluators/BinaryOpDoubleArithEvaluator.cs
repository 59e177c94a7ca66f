/*
 * Adds, subtracts, multiplies or divides two doubles, with the operation chosen once at build time
 * as a delegate and each result written into the local slot reserved by the base constructor. A
 * nil operand, or a result that is NaN, makes the whole expression nil, and division by zero is
 * routed into that NaN case.
 */
using System;
using Velnonex.Script;
using Velnonex.Values;

namespace Velnonex.Evaluators
{
    //double同士の四則演算評価器
    public class BinaryOpDoubleArithEvaluator : BinaryOpEvaluator
    {
        public delegate double NumOp(double left, double right);
        private NumOp _operator;

        public BinaryOpDoubleArithEvaluator(EvaluatorBuildContext ctx,
                                            Evaluator left, Evaluator right,
                                            BinaryOperator op)
            : base(ctx, BT.Double,left, right)
        {
            _operator = ToOperatorDelegate(op);
        }

        public override BV Eval(EvalContext context)
        {
            BV left = _left.Eval(context);
            // The left side is checked before the right is evaluated, so a nil left skips the
            // right operand entirely.
            if (left.IsNil) { return _retType.Nil; }

            BV right = _right.Eval(context);
            if (right.IsNil) { return _retType.Nil; }

            double result = _operator(((BDouble)left).Value, ((BDouble)right).Value);

            // NaN becomes nil, e.g. 1 / 0 gives NaN from DivOp and so nil; infinities from
            // overflow are not NaN and pass through as values.
            if (double.IsNaN(result)) {
                return BT.Double.Nil;
            }

            BDouble ret = (BDouble)context.Stack.GetAt(_resultLocalIndex);
            ret.Value = result;
            return ret;
        }
        public static double AddOp(double left, double right) { return left + right; }
        public static double SubOp(double left, double right) { return left - right; }
        public static double MulOp(double left, double right) { return left * right; }
        public static double DivOp(double left, double right)
        {
            if (right != 0) {
                return left / right;
            }
            else {
                return double.NaN;
            }
        }
        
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
                default:
                    // Mod is not handled here, so a Mod between numbers that reaches this class
                    // makes the constructor throw at build time.
                    throw new ScriptException("数値には四則演算のみです");
            }
        }

    }
}
