namespace Velnonex.Values
{
	public class BString : BV
	{
		string _value;

		public BString(string value)
		{
			_value = value;
		}

		public string Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public override BT BT
		{
			get { return BT.String; }
		}

		public override void Let(BV v)
		{
			_value = ((BString)v)._value;
			LetNil(v);
		}

		public override void Format(BVFormatter f)
		{
			f.String(this);
		}
	}
}
