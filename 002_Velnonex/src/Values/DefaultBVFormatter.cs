using System.Text;

namespace Velnonex.Values
{
	public class DefaultBVFormatter : BVFormatter
	{
		string _result;

		public DefaultBVFormatter()
		{
		}

		public override string Result
		{
			get { return _result; }
		}

		bool Nil(BV v)
		{
			if (v.IsNil)
				_result = "nil";
			return v.IsNil;
		}

		public override void Default(BV v)
		{
			if (!Nil(v))
				_result = v.BT == null ? "" : v.BT.Name;
		}

		public override void Int(BInt v) { if (!Nil(v)) _result = v.Value.ToString(); }
		public override void Double(BDouble v) { if (!Nil(v)) _result = v.Value.ToString("0.####"); }
		public override void Bool(BBoolean v) { if (!Nil(v)) _result = v.Value ? "true" : "false"; }
		public override void String(BString v) { if (!Nil(v)) _result = v.Value; }
		public override void Date(BDate v) { if (!Nil(v)) _result = BDate.FormatYYYYMMDD(v); }
		public override void Time(BTime v) { if (!Nil(v)) _result = BTime.FormatHHMM(v); }
		public override void Stock(StockRef v) { if (!Nil(v)) _result = v.Stock.Profile.Code; }

		public override void Candle(Candle v)
		{
			if (!Nil(v))
				_result = string.Format("O{0} H{1} L{2} C{3} V{4}", v.Open, v.High, v.Low, v.Close, v.Volume);
		}

		public override void TickData(TickData v)
		{
			if (!Nil(v))
				_result = string.Format("{0} {1} {2}", v.TimeAsString, v.Price, v.Volume);
		}

		public override void Array(BArray v)
		{
			if (Nil(v))
				return;
			StringBuilder buf = new StringBuilder("[");
			for (int i = 0; i < v.Count; i++) {
				if (i > 0)
					buf.Append(", ");
				v[i].Format(this);
				buf.Append(_result);
			}
			_result = buf.Append("]").ToString();
		}
	}
}
