namespace Velnonex.Screening {
	/// <summary>
	/// スクリーニング・自動売買検証の対象銘柄の絞り込み。
	/// </summary>
	public enum ScreeningFilterType {
		NotApplicable, //全銘柄
		Nikkei225,     //日経225採用銘柄
		Seibu,         //東証一部
		AllCurrencies  //全通貨ペア
	}
}
