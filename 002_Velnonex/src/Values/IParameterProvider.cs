namespace Velnonex.Values
{
	/// <summary>
	/// $name で参照されるパラメータの供給元。
	/// </summary>
	public interface IParameterProvider
	{
		INamedValue FindParameter(string name);
	}
}
