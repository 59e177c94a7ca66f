namespace Velnonex.Chart {
	/// <summary>
	/// 指標の一つの引数についての、指標編集ツールチップ用の情報
	/// </summary>
	public class IndicatorSchemaParameterInfo {
		private bool _isAttachedToPreference;
		private string _preferenceID, _localName, _rawDescription;

		public IndicatorSchemaParameterInfo(bool attached, string preference_id, string local_name, string raw_description) {
			_isAttachedToPreference = attached;
			_preferenceID = preference_id;
			_localName = local_name;
			_rawDescription = raw_description;
		}

		//引数がチャートのパラメータそのもので、設定から変えられる
		public bool IsAttachedToPreference {
			get { return _isAttachedToPreference; }
		}
		//ExtensionKitPreference.Findに渡すパラメータのID
		public string PreferenceID {
			get { return _preferenceID; }
		}
		//定義の中での引数名
		public string LocalName {
			get { return _localName; }
		}
		//"期間 $n $unit"のような説明。$引数名 と $unit は表示時に置き換えられる
		public string RawDescription {
			get { return _rawDescription; }
		}
	}
}
