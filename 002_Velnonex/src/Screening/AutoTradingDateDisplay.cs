namespace Velnonex.Screening {
	/// <summary>
	/// 自動売買検証の結果一覧に出す日付。オプションの選択肢("条件成立時","取引時")と同じ順序。
	/// </summary>
	public enum AutoTradingDateDisplay {
		Condition, //条件成立日
		Trade      //約定日
	}
}
