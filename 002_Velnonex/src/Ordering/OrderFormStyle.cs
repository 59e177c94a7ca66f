namespace Velnonex.Ordering {
	/// <summary>
	/// The option page's combo box index is cast to this enum.
	/// </summary>
	public enum OrderFormStyle {
		Owned,
		StandAlone
	}

	/// <summary>
	/// The position list's 建玉別表示 combo box index is cast to this enum.
	/// </summary>
	public enum PositionListDisplayStyle {
		Detailed,
		CombineSameStock
	}

	/// <summary>
	/// The order list's 表示 combo box index is cast to this enum.
	/// </summary>
	public enum OrderListDisplayStyle {
		All,
		NotTradedOnly
	}

	/// <summary>
	/// Whether a partly traded order shows its traded part or the rest. TradedVolume is the
	/// spelling of the securities lists.
	/// </summary>
	public enum PartialTradeDisplay {
		ShowTradedPart,
		ShowRemainingPart,
		TradedVolume = ShowTradedPart
	}

	/// <summary>
	/// Indices in the OrderingPlugin.OrderingIcons strip.
	/// </summary>
	public enum OrderingIconID {
		StockOrder = 9,
		OrderChange = 10,
		OrderCancel = 11
	}
}
