/*
 * Evaluators that read values: one from a single named value, one from several candidates picked
 * by index, and one returning the context's current this value.
 */
using Velnonex.Script;
using Velnonex.Values;

namespace Velnonex.Evaluators {
	public class NamedValueRefEvaluator : Evaluator {
		private INamedValue _value;
		public NamedValueRefEvaluator(INamedValue v)
			: base(v.BT) {
			_value = v;
		}

		public override BV Eval(EvalContext context) {
			return _value.GetValue(context);
		}
	}

	public class MultipleNamedValueRefEvaluator : Evaluator {
		private INamedValue[] _values;
		private int _collectIndex; //_valuesのどれをevalして返すか

		public MultipleNamedValueRefEvaluator(INamedValue[] values)
			: base(values[0].BT) {
			_values = values;
			// CollectIndex must be set before Eval, since -1 is out of range; setting it also
			// switches the return type from the first candidate's type to the chosen one's.
			_collectIndex = -1;
		}
		public int Count {
			get {
				return _values.Length;
			}
		}
		public INamedValue GetAt(int index) {
			return _values[index];
		}

		public int CollectIndex {
			get {
				return _collectIndex;
			}
			set {
				_collectIndex = value;
				_retType = _values[value].BT;
			}
		}
		public override BV Eval(EvalContext context) {
			return _values[_collectIndex].GetValue(context);
		}
	}

	public class ThisEvaluator : Evaluator {

		public ThisEvaluator(BT type)
			: base(type) {
		}

		/// <summary>
		/// Returns whatever ContextValue holds at that moment, which ReferenceEvaluator and
		/// SystemFunctionEvaluator swap in around their inner evaluation.
		/// </summary>
		public override BV Eval(EvalContext context) {
			return context.ContextValue;
		}
	}
}
