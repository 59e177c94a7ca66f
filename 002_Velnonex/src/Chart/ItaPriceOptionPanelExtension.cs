/*
 * Adds the board and quote chart style page to the option dialog. It supplies a caption, an icon
 * and three preference folder IDs, and passes the folders it receives, by position, to an
 * ItaPriceOptionPanel.
 */
using System.Drawing;
using System.Windows.Forms;

using Poderosa.Usability;
using Poderosa.Preferences;

using Velnonex.Drawing;

using Brarevan;

namespace Velnonex.Chart {
    /// <summary>板・時価チャート設定 フォームの拡張。板・時価チャートのスタイルを変更出来るようにします</summary>
    public class ItaPriceOptionPanelExtension : IOptionPanelExtension {
        private ItaPriceOptionPanel _panel;

        public string Caption {
            get {
                return "板/時価";
            }
        }
        public System.Drawing.Image Icon {
            get {
                return VelnonexRoot.CommonIcons.OptionDialogButtons.GetBitmap(1);
            }
        }
        public string[] PreferenceFolderIDsToEdit {
            get {
                // The order matters, because InitiUI and Commit pass elements 0, 1 and 2 to the
                // panel in this order.
                return new string[] { "cyritia.chart", "cyritia.chart.itaDrawing", "cyritia.chart.currentPriceInfoDrawing" };
            }
        }
        public System.Windows.Forms.Panel ContentPanel {
            get {
                return _panel;
            }
        }
        public void InitiUI(IPreferenceFolder[] values) {
            // The panel is created on first use and then reused, being refilled from the folders
            // each time.
            if (_panel == null) _panel = new ItaPriceOptionPanel();
            _panel.InitUI(values[0], values[1], values[2]);
        }
        public bool Commit(IPreferenceFolder[] values) {
            // Relies on InitiUI having created the panel first.
            return _panel.Commit(values[0], values[1], values[2]);
        }
        public void Dispose() {
            if (_panel != null) {
                _panel.Dispose();
                _panel = null;
            }
        }
    }
}
