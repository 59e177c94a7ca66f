namespace Velnonex.Values
{
	/// <summary>
	/// 呼び出し可能な値。結果は呼び出し側が用意した result に書く。
	/// </summary>
	public abstract class BFunction : BV
	{
		public abstract ExecResult Execute(BV target, EvalContext ctx, BV[] args, BV result);
	}
}
