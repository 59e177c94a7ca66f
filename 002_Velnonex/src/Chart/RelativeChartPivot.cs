namespace Velnonex.Chart {
	/// <summary>
	/// 相対チャートにて、基準となる足を指定する為のEnum
	/// </summary>
	public enum RelativeChartPivot {
		/// <summary>
		/// 初日の始値を基準とする
		/// </summary>
		Begin, 
		/// <summary>
		/// 「大引」時刻の足を基準とする
		/// </summary>
		Center, 
		/// <summary>
		/// 最終日の終値を基準とする
		/// </summary>
		End
	}
}
