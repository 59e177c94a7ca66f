using Brarevan.ORT;
using Velnonex.Environment;

namespace Velnonex.Chart {
	/// <summary>
	/// 複数のオシレータを重ねて描く領域。&lt;oscillatorGroup id=".." height=".."/&gt;
	/// </summary>
	public class OscillatorGroupSchema : OriginReportableObject {
		public ORText id, height;

		private DynamicPreferenceItemImpl _heightInfo;

		public DynamicPreferenceItemImpl HeightInfo {
			get { return _heightInfo; }
		}

		public void Load(ChartSchema parent) {
			_heightInfo = parent.CreatePreference("oscillatorGroup_" + id.ParseMandatoryString() + "_height", height.ParseOptionalString(""));
		}
	}
}
