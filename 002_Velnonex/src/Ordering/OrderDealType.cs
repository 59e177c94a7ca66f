using Poderosa.Util;

namespace Velnonex.Ordering {
	/// <summary>
	/// 取引の種類。Cash is the spelling of the order list for Genbutsu. Settle stands for a close
	/// (決済) deal of the FX lists.
	/// </summary>
	public enum OrderDealType {
		Genbutsu,
		CreditSeido,
		CreditIppan,
		Derivatives,
		FX,
		Settle,
		Cash = Genbutsu
	}

	public enum OrderNewClose {
		New,
		Close
	}

	/// <summary>
	/// 特定口座か一般口座か
	/// </summary>
	public enum OrderKouza {
		Tokutei,
		Ippan
	}

	/// <summary>
	/// 有効期限。Week is the spelling of the confirm drawing for Weekend.
	/// </summary>
	public enum OrderLimitDate {
		Today,
		Weekend,
		Week = Weekend
	}

	/// <summary>
	/// 執行条件。The descriptions are the texts of the order form's condition box. None (Normal in
	/// the FX lists) is an order without a condition.
	/// </summary>
	[EnumDesc(typeof(OrderCondition))]
	public enum OrderCondition {
		[EnumValue(Description = "通常")]
		None,
		[EnumValue(Description = "成行")]
		Nariyuki,
		[EnumValue(Description = "指値")]
		Sashine,
		[EnumValue(Description = "逆指値")]
		Stop,
		[EnumValue(Description = "ストリーミング")]
		Streaming,
		[EnumValue(Description = "寄成")]
		Yorinari,
		[EnumValue(Description = "寄指")]
		Yorisashi,
		[EnumValue(Description = "引成")]
		Hikenari,
		[EnumValue(Description = "引指")]
		Hikesashi,
		[EnumValue(Description = "不成")]
		Sashinari,
		[EnumValue(Description = "通常")]
		Normal = None
	}

	/// <summary>
	/// 複合注文の種類
	/// </summary>
	public enum ConditionalOrder {
		None,
		IFD,
		OCO,
		IFO
	}

	/// <summary>
	/// 逆指値の発動条件。LLL is a trigger the list cannot show.
	/// </summary>
	public enum OrderTriggerType {
		None,
		UpperBreak,
		LowerBreak,
		LLL
	}

	/// <summary>
	/// 特殊な返済: 単元未満株, 現引, 現渡
	/// </summary>
	public enum SpecialOrderClose {
		None,
		Hakabu,
		Genhiki,
		Genwatasi
	}
}
