namespace Velnonex.Chart {
	/// <summary>
	/// ICustomCodeStickyが自分で解釈する設定。文字列にしてスキーマのNewsAppearanceに保存される。
	/// </summary>
	public interface ICustomCodeStickyConfiguration {
	}
}
