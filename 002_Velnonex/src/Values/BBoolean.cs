namespace Velnonex.Values
{
	public class BBoolean : BV
	{
		bool _value;

		public BBoolean(bool value)
		{
			_value = value;
		}

		public bool Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public override BT BT
		{
			get { return BT.Bool; }
		}

		public override void Let(BV v)
		{
			_value = ((BBoolean)v)._value;
			LetNil(v);
		}

		public override void Format(BVFormatter f)
		{
			f.Bool(this);
		}
	}
}
