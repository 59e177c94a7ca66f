namespace Velnonex.Values
{
	/// <summary>
	/// 価格の側。Mid は仲値 (株式ではそのままの値)。
	/// </summary>
	public enum AskBid
	{
		Ask,
		Bid,
		Mid
	}
}
