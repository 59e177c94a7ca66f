using Brarevan.ORT;

namespace Velnonex.Chart {
	/// <summary>
	/// チャートに置く付箋。&lt;sticky name="定義のid" args="5,$n"/&gt;
	/// </summary>
	public class StickySchema : OriginReportableObject {
		public ORText name, args;

		private StickyDefinition _definition;

		public string[] Arguments {
			get { return IndicatorSchema.SplitArguments(args); }
		}
		public StickyDefinition StickyDefinition {
			get { return _definition; }
		}

		public void Load(ChartSchema parent) {
			_definition = parent.FindStickyDefinition(name.ParseMandatoryString());
			if (_definition==null)
				throw new System.FormatException(string.Format("{0}\n付箋の定義 {1} がありません", name.LocationString, name.Value));
		}
	}
}
