namespace Velnonex.Values
{
	public interface IEvaluator
	{
		BT BT { get; }
		BV Eval(EvalContext context);
	}
}
