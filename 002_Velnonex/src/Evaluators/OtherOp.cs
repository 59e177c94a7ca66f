/*
 * Evaluates member-style references, function calls and array indexing. A reference briefly
 * replaces the context's this value with its left operand so that the right side can read it. A
 * call evaluates its arguments into a preallocated buffer and passes the current this value and a
 * result slot held on the stack. A nil execution result becomes the return type's nil.
 */
using Velnonex.Values;

namespace Velnonex.Evaluators {
	/// <summary>
	/// left->right(someVar)という形式の演算。leftの値をrightがthis参照でアクセスする。
	/// </summary>
	public class ReferenceEvaluator : Evaluator {
		private Evaluator _left;
		private Evaluator _right;

		public ReferenceEvaluator(Evaluator left, Evaluator right)
			: base(right.BT) {
			_left = left;
			_right = right;
		}

		public override BV Eval(EvalContext context) {
			BV left = _left.Eval(context);
			if (left.IsNil)
				return _retType.Nil;
			// Saving and restoring the previous value lets nested references each see their own
			// left operand.
			BV current = context.ContextValue;
			context.ContextValue = left;
			BV right = _right.Eval(context);
			context.ContextValue = current;
			return right;
		}
	}

	public class InvokeEvaluator : Evaluator {
		private Evaluator _function;
		private Evaluator[] _argEvaluators;
		private int _argumentMemoryIndex;
		private int _resultIndex;

		public InvokeEvaluator(EvaluatorBuildContext ctx, Evaluator function, Evaluator[] args)
			: base(ToReturnType(function)) {
			_function = function;
			_argEvaluators = args;
			// A call with no arguments allocates no buffer and stores -1, which Eval turns into a
			// null argument array.
			_argumentMemoryIndex = (_argEvaluators == null || _argEvaluators.Length == 0) ? -1 : ctx.AllocateInvokeArgMemory(_argEvaluators.Length);
			// Reserves an unnamed local of the return type, reused on every call to hold the
			// result.
			_resultIndex = ctx.DefineLocal("", _retType);
		}

		private static BT ToReturnType(Evaluator e) {
			BFunctionT ft = e.BT as BFunctionT;
			return ft.ReturnType;
		}

		public override BV Eval(EvalContext context) {
			BV varThis = context.ContextValue;
			// A null context value means no this is in scope and the call goes ahead; only a this
			// that is present but nil stops it.
			if (varThis != null && varThis.IsNil)
				return _retType.Nil;

			BV[] argStorage = _argumentMemoryIndex == -1 ? null : context.Stack.GetInvokeArgumentBuffer(_argumentMemoryIndex);
			if (argStorage != null) {
				// Arguments fill the shared buffer left to right, and the first nil ends the call
				// before the function operand is evaluated.
				for (int i = 0; i < argStorage.Length; i++) {
					BV var = _argEvaluators[i].Eval(context);
					if (var.IsNil)
						return _retType.Nil; //実行中止
					argStorage[i] = var;
				}
			}

			BFunction function = _function.Eval(context) as BFunction;

			BV result = context.Stack.GetAt(_resultIndex);
			ExecResult execResult = function.Execute(varThis, context, argStorage, result);
			if (execResult == ExecResult.Nil)
				return _retType.Nil;

			return result;
		}
	}

	public class ArrayEvaluator : Evaluator {
		private Evaluator _array;
		private Evaluator _index;

		public ArrayEvaluator(Evaluator array, Evaluator index)
			: base(array.BT.AsArray().ElementType) {
			_array = array;
			_index = index;
		}

		public override BV Eval(EvalContext context) {
			BV vararray = _array.Eval(context);
			if (vararray.IsNil)
				return _retType.Nil;
			BV vari = _index.Eval(context);
			if (vari.IsNil)
				return _retType.Nil;
			// Only a nil array or a nil index is handled here; the index value goes straight to
			// the array indexer.
			return vararray.AsArray()[((BInt)vari).Value];
		}
	}

}
