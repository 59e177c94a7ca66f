using System;

namespace Velnonex.Values
{
	/// <summary>
	/// 組み込み関数の実装の形。target はレシーバ (なければ null)、結果は result に書く。
	/// </summary>
	public delegate ExecResult BInternalExecution(BV target, EvalContext extra, BV[] args, BV result);

	/// <summary>
	/// C# で実装された関数。名前付きの値として関数ライブラリに入り、その値は自分自身。
	/// </summary>
	public class HardCodedFunction : BFunction, INamedValue
	{
		string _name;
		BFunctionT _type;
		BInternalExecution _f;

		public HardCodedFunction(string name, BT target, BT ret, BT[] args, BInternalExecution f)
		{
			_name = name;
			_type = new BFunctionT(target, args, ret);
			_f = f;
		}

		public string Name
		{
			get { return _name; }
		}

		public override BT BT
		{
			get { return _type; }
		}

		public BFunctionT FunctionT
		{
			get { return _type; }
		}

		public BV GetValue(EvalContext ctx)
		{
			return this;
		}

		public override ExecResult Execute(BV target, EvalContext ctx, BV[] args, BV result)
		{
			return _f(target, ctx, args, result);
		}

		public override void Let(BV v)
		{
			throw new NotSupportedException();
		}
	}
}
