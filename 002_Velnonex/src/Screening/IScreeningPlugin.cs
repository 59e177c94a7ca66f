namespace Velnonex.Screening {
	/// <summary>
	/// スクリーニングプラグインに自動売買検証の実装を登録する。
	/// </summary>
	public interface IScreeningPlugin {
		void RegisterAutoTrading(IAutoTradingFeature at);
	}
}
