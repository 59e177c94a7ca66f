/*
 * Plugs the general option panel into the options dialog, editing a single preference folder. The
 * panel is built on the first InitiUI and then reused, and Commit needs InitiUI to have run first.
 * Dispose releases the panel so the next InitiUI builds a fresh one.
 */
using System.Drawing;
using System.Windows.Forms;
using Poderosa;
using Poderosa.Preferences;
using Poderosa.Usability;

namespace Velnonex.Usability {
	public class GeneralOptionPanelExtension : IOptionPanelExtension {
		private GeneralOptionPanel _panel;

		#region IOptionPanelExtension
		public string Caption {
			get {
				return "全般";
			}
		}
		/// <summary>
		/// Picks one of two bitmaps from the large sessions icon set, depending on the group flag.
		/// </summary>
		public Image Icon {
			get {
				return
					VelnonexVersionInfo.IsCentralRennemexGroup ?
					VelnonexRoot.CommonIcons.LargeSessions.GetBitmap(9) :
					VelnonexRoot.CommonIcons.LargeSessions.GetBitmap(6);
			}
		}
		public string[] PreferenceFolderIDsToEdit {
			get {
				return new string[] { "cyritia.common" };
			}
		}
		public Panel ContentPanel {
			get {
				return _panel;
			}
		}

		/// <param name="values">Configのリストにあるフォルダの順番で与えられる</param>
		public void InitiUI(IPreferenceFolder[] values) {
			if (_panel == null)
				_panel = new GeneralOptionPanel();
			_panel.InitUI(values[0]);
		}
		public bool Commit(IPreferenceFolder[] values) {
			return _panel.Commit(values[0]);
		}
		public void Dispose() {
			if (_panel != null)
				_panel.Dispose();
			_panel = null;
		}
		#endregion
	}
}
