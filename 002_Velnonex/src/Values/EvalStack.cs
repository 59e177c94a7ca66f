using Velnonex.Evaluators;

namespace Velnonex.Values
{
	/// <summary>
	/// 評価中のスロット。先頭が引数、続いて EvaluatorBuildContext.DefineLocal で定義された中間値。
	/// 関数呼び出しの引数バッファも持つ。
	/// </summary>
	public class EvalStack
	{
		BV[] _slots;
		BV[][] _invokeArgs;

		public EvalStack(int argCount, LocalVariable[] intermediates, int[] invokeArgSizes)
		{
			_slots = new BV[argCount + intermediates.Length];
			for (int i = 0; i < intermediates.Length; i++) {
				BT t = intermediates[i].BT;
				_slots[argCount + i] = t == null ? null : t.CreateInstance();
			}
			_invokeArgs = new BV[invokeArgSizes.Length][];
			for (int i = 0; i < invokeArgSizes.Length; i++)
				_invokeArgs[i] = new BV[invokeArgSizes[i]];
		}

		public int Count
		{
			get { return _slots.Length; }
		}

		public BV GetAt(int index)
		{
			return _slots[index];
		}

		public void SetAt(int index, BV value)
		{
			_slots[index] = value;
		}

		public BV[] GetInvokeArgumentBuffer(int index)
		{
			return _invokeArgs[index];
		}
	}
}
