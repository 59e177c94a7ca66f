using Brarevan.ORT;
using Velnonex.Script;

namespace Velnonex.Chart {
	/// <summary>
	/// 条件を満たした足に付く付箋の定義。&lt;stickyDefinition id=".." parameters=".." condition=".." label=".."/&gt;
	/// customCodeを指定すると条件とラベルの代わりにICustomCodeStickyの型を使う。
	/// </summary>
	public class StickyDefinition : OriginReportableObject {
		public ORText id, parameters, condition, label, customCode, title, margin, maxWidth, vAlignment, hAlignment;

		private ParameterListDefinition _parsedParameterDefinition;
		private StringBuilderWithExpression _parsedLabelFormat;

		public ParameterListDefinition ParsedParameterDefinition {
			get {
				if (_parsedParameterDefinition==null)
					_parsedParameterDefinition = Expression.ParseParameterListDefinition(parameters);
				return _parsedParameterDefinition;
			}
		}
		public StringBuilderWithExpression ParsedLabelFormat {
			get {
				if (_parsedLabelFormat==null)
					_parsedLabelFormat = new StringBuilderWithExpression().Build(label);
				return _parsedLabelFormat;
			}
		}
	}
}
