namespace Velnonex.Screening {
	/// <summary>
	/// screening要素のcolumn要素。自動売買検証の追加列と同じ形(label, expression, format)。
	/// </summary>
	public class ScreeningSchemaColumn : AutoTradingAdditionalColumn {
	}
}
