using Brarevan.ORT;
using Velnonex.Environment;

namespace Velnonex.Screening {
	/// <summary>
	/// 拡張キットのscreening要素。抽出条件(filter)と結果の列(column)を持つ。
	/// </summary>
	public class ScreeningSchema : ExtensionKitItemWithParameter {
		public ORText title, filter;
		public ORCollectionMember<ScreeningSchemaColumn> column;

		public ScreeningSchema() {
			column = new ORCollectionMember<ScreeningSchemaColumn>();
		}
	}
}
