namespace Velnonex.Values
{
	/// <summary>
	/// 現在値だけの日中データ (Data の LightIntraDayTrade)。LightIntraDayTrade がなければ nil。
	/// </summary>
	public class LightIntraDayTradeRef : BV
	{
		Velnonex.Data.LightIntraDayTrade _value;

		public LightIntraDayTradeRef()
		{
		}

		public LightIntraDayTradeRef(Velnonex.Data.LightIntraDayTrade value)
		{
			_value = value;
		}

		public Velnonex.Data.LightIntraDayTrade Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public override bool IsNil
		{
			get { return _value == null; }
		}

		public override void Let(BV v)
		{
			_value = ((LightIntraDayTradeRef)v)._value;
		}

		public override BT BT
		{
			get { return LightIntraDayTradeType.instance; }
		}
	}
}
