/*
 * Evaluates let bindings, which store values into stack locals before running a body, and lambdas,
 * which yield a method value with captured outer values bound at evaluation time.
 */
using Velnonex.Values;

namespace Velnonex.Evaluators {
	public class LetEvaluator : Evaluator {
		private int[] _indices;
		private Evaluator[] _localEvals;
		private Evaluator _body;

		public LetEvaluator(EvaluatorBuildContext ctx, int[] indices, Evaluator[] evals, Evaluator body)
			: base(body.BT) {
			_indices = indices;
			_localEvals = evals;
			_body = body;
		}

		/// <summary>
		/// Bindings are evaluated and stored in order, so a later binding reads the slots already
		/// filled by earlier ones; the first nil stops the let and returns the body type's nil, and
		/// earlier slots stay assigned.
		/// </summary>
		public override BV Eval(EvalContext context) {
			for (int i = 0; i < _indices.Length; i++) {
				BV val = _localEvals[i].Eval(context);
				BV local = context.Stack.GetAt(_indices[i]);
				if(val.IsNil)
					return _body.BT.Nil; //実行中止
				local.Let(val);
			}
			return _body.Eval(context);
		}

	}

	public class LambdaEvaluator : Evaluator {
		BMethod _method;
		BMethodValue _value;

		public LambdaEvaluator(EvaluatorBuildContext ctx, BMethod m)
			: base(m.FunctionT) {
			_method = m;
			_value = new BMethodValue(m);
		}

		public override BV Eval(EvalContext context) {
			BMethod.ExternalBoundValueTag[] exts = _method.ExternalContextValues;
			// With no captured values, the one prebuilt method value is shared; otherwise each
			// evaluation creates a new BMethodValue bound to values read from the current context.
			if (exts != null && exts.Length > 0) {
				BMethodValue newm = new BMethodValue(_method);
				for (int i = 0; i < exts.Length; i++) {
					BV v = exts[i].externalVar.GetValue(context);
					newm.ExternalBoundValues[i].Let(v);
				}
				return newm;
			}
			else
				return _value;
		}
	}
}
