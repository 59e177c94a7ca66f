namespace Velnonex.Values
{
	/// <summary>
	/// 仲値の足。スプレッドは出来高の位置、スワップは信用残の位置に持つ。Ask は仲値 + スプレッドの半分。
	/// </summary>
	public class FXCandle : Candle
	{
		public FXCandle()
		{
		}

		public int Spread { get { return Volume; } set { Volume = value; } }
		public int LongSwap { get { return CreditLong; } set { CreditLong = value; } }
		public int ShortSwap { get { return CreditShort; } set { CreditShort = value; } }

		public int MidToAsk(int value)
		{
			return value + (Spread >> 1);
		}

		public int MidToBid(int value)
		{
			return value - (Spread >> 1);
		}

		public int MidToValue(int value, AskBid ab)
		{
			return ab == AskBid.Ask ? MidToAsk(value) : ab == AskBid.Bid ? MidToBid(value) : value;
		}

		public int AskHigh { get { return MidToAsk(High); } }
		public int AskLow { get { return MidToAsk(Low); } }
		public int BidHigh { get { return MidToBid(High); } }
		public int BidLow { get { return MidToBid(Low); } }
	}
}
