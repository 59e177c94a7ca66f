namespace Velnonex.ExternalData {
	/// <summary>
	/// 外部データの主キーの種類。NumberOfDays は日付だけ、DateAndStock は日付と銘柄コードの２つ。
	/// </summary>
	public enum ExternalDataKeyType {
		NumberOfDays,
		DateAndStock
	}
}
