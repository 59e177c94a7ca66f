namespace Velnonex.Values
{
	/// <summary>
	/// 値を表示用の文字列にする。値の Format から種類ごとのメソッドが呼ばれ、結果は Result。
	/// </summary>
	public abstract class BVFormatter
	{
		public abstract string Result { get; }

		public abstract void Default(BV v);

		public virtual void Int(BInt v) { Default(v); }
		public virtual void Double(BDouble v) { Default(v); }
		public virtual void Bool(BBoolean v) { Default(v); }
		public virtual void String(BString v) { Default(v); }
		public virtual void Date(BDate v) { Default(v); }
		public virtual void Time(BTime v) { Default(v); }
		public virtual void Array(BArray v) { Default(v); }
		public virtual void Candle(Candle v) { Default(v); }
		public virtual void Stock(StockRef v) { Default(v); }
		public virtual void TickData(TickData v) { Default(v); }
	}
}
