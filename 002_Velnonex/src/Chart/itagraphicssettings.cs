/*
 * Holds the drawing settings for the order board. Fonts, brushes, row pitch, margin, column widths
 * and the layout style are registered under string keys by the `Define*` calls in
 * `CreateElements`. `darkEffectRatio`, `animationTime` and `fadingWaitLength` are plain fields
 * that are only assigned there. `layoutStyle` exposes the stored integer as the enum.
 */
using Velnonex.Drawing;

namespace Velnonex.Chart
{
    /// <summary>
    /// ItaGraphicsSettingsは、気配値の描画設定を保持するクラスです。
    /// </summary>
    public class ItaGraphicsSettings : DrawingSettingsBase
    {
        /// <summary>
        /// `ItaLayoutParam` gives Legacy its own mirrored columns; Plain has its own cases, and the
        /// other styles share the default case.
        /// </summary>
        public enum LayoutStyle
        {
            Legacy,
            Plain,
            FixPricetoLeft,
            /// <summary>何も表示しない</summary>
            None
        }

        /// <summary>
        /// Integer storage behind `layoutStyle`.
        /// </summary>
        public DSInt layoutStyleI;

        public DSFont priceFont;
        public DSFont askVolumeFont;
        public DSFont askVolumeDiffFont;
        public DSFont bidVolumeFont;
        public DSFont bidVolumeDiffFont;

        public DSBrush priceColor;
        public DSBrush activePriceBackColor;
        public DSBrush remarkColor;
        public DSBrush hoveredSashineColor;
        public DSBrush askVolumeColor;
        public DSBrush bidVolumeColor;
        public DSBrush volumeDiffPositiveColor;
        public DSBrush volumeDiffNegativeColor;
        public DSInt pitch;
        public DSInt margin;

        /// <summary>
        /// Not registered through `Define*`, so it holds only the value assigned in
        /// `CreateElements`.
        /// </summary>
        public double darkEffectRatio;

        public DSInt priceAreaWidth;
        public DSInt remarkAreaWidth;
        public DSInt volumeAreaWidth;
        public DSInt diffAreaWidth;
        public double animationTime;
        public double fadingWaitLength;

        /// <summary>
        /// The getter casts the stored int; the setter writes the underlying item rather than this
        /// wrapper.
        /// </summary>
        public ItaGraphicsSettings.LayoutStyle layoutStyle {
            get {
                return (LayoutStyle)this.layoutStyleI.V;
            }
            set {
                this.layoutStyleI.UnderlyingItem.AsInt().Value = (int)value;
            }
        }

        public ItaGraphicsSettings(string id) : base(id)
        {
            
        }

        protected override void CreateElements() {
            // Registers the chart preferences as a listener for changes to this settings folder.
            this.GetFolder().AddChangeListener(VelnonexRoot.FixedPreferences.Chart);

            layoutStyleI = DefineInt("layoutStyle", (int)LayoutStyle.Legacy);

            priceFont = DefineFont("priceFont", "ＭＳ ゴシック", 10);
            askVolumeFont = DefineFont("askVolumeFont", "ＭＳ ゴシック", 10);
            askVolumeDiffFont = DefineFont("askVolumeDiffFont", "ＭＳ ゴシック", 9);
            bidVolumeFont = DefineFont("bidVolumeFont", "ＭＳ ゴシック", 10);
            bidVolumeDiffFont = DefineFont("bidVolumeDiffFont", "ＭＳ ゴシック", 9);
            
            // Row height for one price level; `ItaControl` sizes the board as eleven of these
            // rows.
            pitch = DefinePositiveInt("pitch", 15);
            margin = DefineInt("margin", 3);

            this.animationTime = 0.4;
            // Pause before the fade is shown.
            this.fadingWaitLength = 0.3; //fading見せるまでの停止時間

            priceAreaWidth = DefinePositiveInt("priceAreaWidth", 60);
            remarkAreaWidth = DefinePositiveInt("remarkAreaWidth", 15);
            volumeAreaWidth = DefinePositiveInt("volumeAreaWidth", 60);
            // Unlike the other widths this one is `DefineInt`, not `DefinePositiveInt`.
            diffAreaWidth = DefineInt("diffAreaWidth", 80);

            this.askVolumeColor = DefineBrush("askVolumeColor", System.Drawing.Color.SkyBlue);
            this.bidVolumeColor = DefineBrush("bidVolumeColor", System.Drawing.Color.Tomato);

            priceColor = DefineBrush("priceColor", System.Drawing.Color.Yellow);
            activePriceBackColor = DefineBrush("activePriceBackColor", System.Drawing.Color.DarkOliveGreen);
            remarkColor = DefineBrush("remarkColor", System.Drawing.Color.Red);
            volumeDiffPositiveColor = DefineBrush("volumeDiffPositiveColor", System.Drawing.Color.LightCyan);
            volumeDiffNegativeColor = DefineBrush("volumeDiffNegativeColor", System.Drawing.Color.LightPink);

            this.darkEffectRatio = 0.6;
            hoveredSashineColor = DefineBrush("hoveredSashineColor", System.Drawing.Color.DarkOliveGreen);
        }

        public void AssertValid() {
        }
    }
}
