namespace Velnonex.Ordering {
	/// <summary>
	/// 注文の状態。Preparing is a reserved order not sent yet. The order is the order list's sort
	/// order by status.
	/// </summary>
	public enum OrderStatus {
		Preparing,
		Ordered,
		Changed,
		Traded,
		Cancelled,
		Expired
	}

	/// <summary>
	/// Lock while a send, change or cancel of the order is under way.
	/// </summary>
	public enum OrderTransactionStatus {
		Stable,
		Lock
	}

	/// <summary>
	/// What the broker allows on an order or position.
	/// </summary>
	public enum OrderRestriction {
		None,
		Locked,
		CancelOnly,
		Unavailable
	}
}
