namespace Velnonex.Values
{
	/// <summary>
	/// 約定が買い (Ask) と売り (Bid) のどちらで起きたか。
	/// </summary>
	public enum TickItaRelation
	{
		Unknown,
		Ask,
		Bid
	}
}
