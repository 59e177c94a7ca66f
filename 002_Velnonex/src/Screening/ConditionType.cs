namespace Velnonex.Screening {
	/// <summary>
	/// 売買条件が成立したときの約定のしかた。前の6つはスキーマのtype属性から、
	/// 後の5つは約定の結果の区分として使う。
	/// </summary>
	public enum ConditionType {
		TomorrowOpen,  //翌日始値
		TomorrowClose, //翌日終値
		TodayClose,    //当日終値
		Sashine,       //翌日指値
		Gyakusashine,  //翌日逆指値
		Yorisashi,     //翌日寄指
		LimitBuyTriggered,
		LimitSellTriggered,
		TakeProfitTriggered,
		Exit,
		Losscut
	}
}
