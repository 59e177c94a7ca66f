using System.Drawing;
using System.Windows.Forms;

using Poderosa.Preferences;

using Velnonex.Forms;

namespace Velnonex.Chart {
    /// <summary>板・時価のオプションページ。板と現在値の表示スタイル、板の増減表示、現在値のアニメーションを編集します</summary>
    public class ItaPriceOptionPanel : Panel {
        private GroupBox _itaGroup;
        private Label _itaLayoutLabel;
        private ComboBox _itaLayoutBox;
        private CheckBox _enableItaDiff;

        private GroupBox _priceGroup;
        private Label _priceLayoutLabel;
        private ComboBox _priceLayoutBox;
        private Label _priceAnimationStyleLabel;
        private ComboBox _priceAnimationStyleBox;
        private CheckBox _enablePriceInfoAnimation;

        public ItaPriceOptionPanel() {
            _itaGroup = new GroupBox();
            _itaGroup.Text = "板";
            _itaGroup.Location = new Point(8, 8);
            int cy = 16;
            _itaLayoutLabel = FormUtil.CreateLabel("板の表示(&L)");
            _itaLayoutLabel.Location = new Point(8, cy);
            _itaLayoutLabel.Size = new Size(144, 19);
            // Item order follows ItaGraphicsSettings.LayoutStyle, because the index is stored.
            _itaLayoutBox = FormUtil.CreateComboBox(new string[] { "売買左右", "一列", "価格左固定", "表示しない" });
            _itaLayoutBox.Location = new Point(152, cy);
            _itaLayoutBox.Size = new Size(128, 19);
            cy += 24;
            _enableItaDiff = new CheckBox();
            _enableItaDiff.Text = "数量の増減を表示する(&D)";
            _enableItaDiff.Location = new Point(8, cy);
            _enableItaDiff.Size = new Size(272, 24);
            cy += 24;
            _itaGroup.Controls.AddRange(new Control[] { _itaLayoutLabel, _itaLayoutBox, _enableItaDiff });
            _itaGroup.Size = new Size(440, cy + 8);

            _priceGroup = new GroupBox();
            _priceGroup.Text = "現在値";
            _priceGroup.Location = new Point(8, _itaGroup.Bottom + 8);
            cy = 16;
            _priceLayoutLabel = FormUtil.CreateLabel("現在値の表示(&P)");
            _priceLayoutLabel.Location = new Point(8, cy);
            _priceLayoutLabel.Size = new Size(144, 19);
            // Item order follows CurrentPriceInfoGraphicsSettings.LayoutStyle (None, Normal).
            _priceLayoutBox = FormUtil.CreateComboBox(new string[] { "表示しない", "表示する" });
            _priceLayoutBox.Location = new Point(152, cy);
            _priceLayoutBox.Size = new Size(128, 19);
            cy += 24;
            _priceAnimationStyleLabel = FormUtil.CreateLabel("価格変化アニメーション(&N)");
            _priceAnimationStyleLabel.Location = new Point(8, cy);
            _priceAnimationStyleLabel.Size = new Size(144, 19);
            _priceAnimationStyleBox = FormUtil.CreateComboBox(new string[] { "上下にスライド", "点滅" });
            _priceAnimationStyleBox.Location = new Point(152, cy);
            _priceAnimationStyleBox.Size = new Size(128, 19);
            cy += 24;
            _enablePriceInfoAnimation = new CheckBox();
            _enablePriceInfoAnimation.Text = "現在値の変化をアニメーションで表示する(&A)";
            _enablePriceInfoAnimation.Location = new Point(8, cy);
            _enablePriceInfoAnimation.Size = new Size(312, 24);
            cy += 24;
            _priceGroup.Controls.AddRange(new Control[] { _priceLayoutLabel, _priceLayoutBox, _priceAnimationStyleLabel, _priceAnimationStyleBox, _enablePriceInfoAnimation });
            _priceGroup.Size = new Size(440, cy + 8);

            Controls.Add(_itaGroup);
            Controls.Add(_priceGroup);
        }

        /// <summary>
        /// The folders come in the order of ItaPriceOptionPanelExtension.PreferenceFolderIDsToEdit.
        /// </summary>
        public void InitUI(IPreferenceFolder chart, IPreferenceFolder ita_drawing, IPreferenceFolder cpinfo_drawing) {
            ChartPreferences cp = VelnonexRoot.FixedPreferences.Chart;
            ItaGraphicsSettings its = cp.ItaGraphicsSettings;
            CurrentPriceInfoGraphicsSettings cps = cp.CurrentPriceInfoGraphicsSettings;
            _itaLayoutBox.SelectedIndex = ita_drawing.ChildAt(its.layoutStyleI.UnderlyingItem.Index).AsItem().AsInt().Value;
            _enableItaDiff.Checked = chart.ChildAt(cp.EnableItaDiffItem.Index).AsItem().AsBool().Value;
            _priceLayoutBox.SelectedIndex = cpinfo_drawing.ChildAt(cps.layoutStyleI.UnderlyingItem.Index).AsItem().AsInt().Value;
            _priceAnimationStyleBox.SelectedIndex = cpinfo_drawing.ChildAt(cps.priceAnimationStyleI.UnderlyingItem.Index).AsItem().AsInt().Value;
            _enablePriceInfoAnimation.Checked = chart.ChildAt(cp.EnablePriceInfoAnimationItem.Index).AsItem().AsBool().Value;
        }

        public bool Commit(IPreferenceFolder chart, IPreferenceFolder ita_drawing, IPreferenceFolder cpinfo_drawing) {
            ChartPreferences cp = VelnonexRoot.FixedPreferences.Chart;
            ItaGraphicsSettings its = cp.ItaGraphicsSettings;
            CurrentPriceInfoGraphicsSettings cps = cp.CurrentPriceInfoGraphicsSettings;
            ita_drawing.ChildAt(its.layoutStyleI.UnderlyingItem.Index).AsItem().AsInt().Value = _itaLayoutBox.SelectedIndex;
            chart.ChildAt(cp.EnableItaDiffItem.Index).AsItem().AsBool().Value = _enableItaDiff.Checked;
            cpinfo_drawing.ChildAt(cps.layoutStyleI.UnderlyingItem.Index).AsItem().AsInt().Value = _priceLayoutBox.SelectedIndex;
            cpinfo_drawing.ChildAt(cps.priceAnimationStyleI.UnderlyingItem.Index).AsItem().AsInt().Value = _priceAnimationStyleBox.SelectedIndex;
            chart.ChildAt(cp.EnablePriceInfoAnimationItem.Index).AsItem().AsBool().Value = _enablePriceInfoAnimation.Checked;
            return true;
        }
    }
}
