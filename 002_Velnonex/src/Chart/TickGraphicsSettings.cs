using Velnonex.Drawing;

namespace Velnonex.Chart
{
    /// <summary>
    /// TickGraphicsSettingsは、歩み値(TICK)の描画設定を保持するクラスです。
    /// </summary>
    public class TickGraphicsSettings : DrawingSettingsBase
    {
        /// <summary>
        /// Stored as an int in layoutStyleI, so each member's position is its saved value.
        /// </summary>
        public enum LayoutStyle
        {
            Normal,
            /// <summary>何も表示しない</summary>
            None
        }

        public DSInt layoutStyleI;

        public DSFont timeFont;
        public DSFont priceFont;
        public DSFont volumeFont;

        public DSBrush timeColor;
        public DSBrush priceColor;
        public DSBrush upTickColor;
        public DSBrush downTickColor;
        public DSBrush volumeColor;
        public DSInt pitch;
        public DSInt margin;
        public DSInt timeAreaWidth;
        public DSInt priceAreaWidth;

        public double animationTime;

        public TickGraphicsSettings.LayoutStyle layoutStyle {
            get {
                return (LayoutStyle)this.layoutStyleI.V;
            }
            set {
                this.layoutStyleI.UnderlyingItem.AsInt().Value = (int)value;
            }
        }

        public TickGraphicsSettings(string id) : base(id)
        {
        }

        protected override void CreateElements() {
            // Changes in this folder are passed to the chart preferences as a change listener.
            this.GetFolder().AddChangeListener(VelnonexRoot.FixedPreferences.Chart);

            layoutStyleI = DefineInt("layoutStyle", (int)LayoutStyle.Normal);

            timeFont = DefineFont("timeFont", "ＭＳ ゴシック", 9);
            priceFont = DefineFont("priceFont", "ＭＳ ゴシック", 10);
            volumeFont = DefineFont("volumeFont", "ＭＳ ゴシック", 10);

            timeColor = DefineBrush("timeColor", System.Drawing.Color.LightGray);
            priceColor = DefineBrush("priceColor", System.Drawing.Color.White);
            upTickColor = DefineBrush("upTickColor", System.Drawing.Color.LightBlue);
            downTickColor = DefineBrush("downTickColor", System.Drawing.Color.Tomato);
            volumeColor = DefineBrush("volumeColor", System.Drawing.Color.LightCyan);

            pitch = DefinePositiveInt("pitch", 15);
            margin = DefineInt("margin", 3);
            timeAreaWidth = DefinePositiveInt("timeAreaWidth", 60);
            priceAreaWidth = DefinePositiveInt("priceAreaWidth", 80);

            this.animationTime = 0.3;
        }
    }
}
