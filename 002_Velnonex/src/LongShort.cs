namespace Velnonex {
	/// <summary>
	/// 買い建て(ロング)か売り建て(ショート)か。
	/// </summary>
	public enum LongShort {
		Long,
		Short,
		Buy = Long
	}
}
