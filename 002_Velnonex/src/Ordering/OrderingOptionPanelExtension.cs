using System.Drawing;
using System.Windows.Forms;

using Poderosa.Preferences;
using Poderosa.Usability;

namespace Velnonex.Ordering {
	/// <summary>
	/// The option page of ordering; OrderingOptionPanel edits the common folder (values[0]) and
	/// the ordering folder (values[1]).
	/// </summary>
	public class OrderingOptionPanelExtension : IOptionPanelExtension {
		private OrderingOptionPanel _panel;

		public string Caption {
			get { return "発注"; }
		}
		public Image Icon {
			get { return VelnonexRoot.CommonIcons.LargeSessions.GetBitmap(6); }
		}
		public string[] PreferenceFolderIDsToEdit {
			get { return new string[] { "cyritia.common", OrderingPreferences.PREFERENCE_ID }; }
		}
		public Panel ContentPanel {
			get { return _panel; }
		}
		public void InitiUI(IPreferenceFolder[] values) {
			if(_panel == null)
				_panel = new OrderingOptionPanel();
			_panel.InitUI(values[0], values[1]);
		}
		/// <summary>
		/// Relies on InitiUI having created the panel.
		/// </summary>
		public bool Commit(IPreferenceFolder[] values) {
			return _panel.Commit(values[0], values[1]);
		}
		public void Dispose() {
			if(_panel != null) {
				_panel.Dispose();
				_panel = null;
			}
		}
	}
}
