namespace Velnonex.Screening {
	/// <summary>
	/// スクリーニングと自動売買検証のクエリに共通する、対象銘柄の絞り込み。
	/// </summary>
	public abstract class ScreeningQueryBase {
		private ScreeningFilterType _staticFilter;

		public ScreeningFilterType StaticFilter {
			get {
				return _staticFilter;
			}
			set {
				_staticFilter = value;
			}
		}
	}
}
