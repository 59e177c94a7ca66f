namespace Velnonex.Screening {
	/// <summary>
	/// 主列(ランク列でない最初の列)での並べ方。
	/// </summary>
	public enum ScreeningSortType {
		Descending,
		Ascending
	}

	/// <summary>
	/// 結果一覧に出す件数。
	/// </summary>
	public enum ScreeningResultCountType {
		All,
		Top100,
		Top50,
		Top20
	}
}
