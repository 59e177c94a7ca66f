namespace Velnonex.Values
{
	/// <summary>
	/// 名前解決の結果。値がひとつなら single、同名の候補が複数なら multiple。
	/// </summary>
	public class NamedValueCollection
	{
		public INamedValue single;
		public INamedValue[] multiple;

		public NamedValueCollection(INamedValue single)
		{
			this.single = single;
		}

		public NamedValueCollection(INamedValue[] multiple)
		{
			this.multiple = multiple;
		}
	}
}
