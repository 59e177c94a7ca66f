using Brarevan.ORT;
using Velnonex.Script;

namespace Velnonex.Chart {
	/// <summary>
	/// 指標の定義。&lt;indicatorDefinition id="MA" label=".." location="chart" parameters="int n"&gt;
	/// の下に線ごとの &lt;element id=".." label=".." pen=".."&gt;式&lt;/element&gt; を置く。
	/// </summary>
	public class IndicatorDefinition : OriginReportableObject {
		public ORText id, label, location, sharesAppearance, specialPaint, parameters, parameterDescription;
		public ORCollectionMember<Element> element = new ORCollectionMember<Element>();

		private ParameterListDefinition _parsedParameterDefinition;

		public ParameterListDefinition ParsedParameterDefinition {
			get {
				if (_parsedParameterDefinition==null)
					_parsedParameterDefinition = Expression.ParseParameterListDefinition(parameters);
				return _parsedParameterDefinition;
			}
		}

		/// <summary>
		/// 指標の一本の線。式は要素の内容か expression 属性、pen は既定の線のスタイル(BPenStyleの文字列)。
		/// </summary>
		[ORTextValueFieldName("expression")]
		public class Element : OriginReportableObject {
			public ORText id, label, expression, forward, customCode, adjustFigures, pen;
		}
	}
}
