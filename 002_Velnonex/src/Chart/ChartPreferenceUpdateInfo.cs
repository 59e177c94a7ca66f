using System;
using System.Collections.Generic;
using Poderosa;

namespace Velnonex.Chart {
	/// <summary>
	/// ReloadPreferenceコマンドで全セッションに渡す、チャートの設定の何が変わったか。
	/// スキーマを指定したものはそのスキーマのチャートだけに、UpdatedAllSchemaなら全チャートに効く。
	/// </summary>
	public class ChartPreferenceUpdateInfo : IAdaptable {
		private ChartSchema _schema;
		private List<string> _indicatorNames = new List<string>();

		public bool UpdatedAllSchema;
		public bool UpdatedParameters;
		public bool UpdatedAllIndicators;
		public bool UpdatedAppearance;
		public bool UpdatedLabel;

		public ChartPreferenceUpdateInfo() {
		}
		public ChartPreferenceUpdateInfo(ChartSchema schema) {
			_schema = schema;
		}

		public ChartSchema Schema {
			get { return _schema; }
		}

		//変更された指標の定義。その定義を使う指標が引数を評価し直す
		public void AddIndicatorDefinition(IndicatorDefinition def) {
			_indicatorNames.Add(def.id.Value);
		}
		public bool ContainsLocalIndicator(string name) {
			return UpdatedAllIndicators || _indicatorNames.Contains(name);
		}

		public IAdaptable GetAdapter(Type adapter) {
			return BUtil.DefaultGetAdapter(this, adapter);
		}
	}
}
