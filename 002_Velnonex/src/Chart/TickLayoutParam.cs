namespace Velnonex.Chart
{
    /// <summary>
    /// TICK描画のレイアウトパラメータ。表示するかどうかをビューごとに切り替えます。
    /// </summary>
    public class TickLayoutParam
    {
        TickGraphicsSettings.LayoutStyle _layoutStyle;

        private TickGraphicsSettings _s;

        public TickLayoutParam(TickGraphicsSettings s)
        {
            _s = s;
            // The style is copied once. Later changes to the settings are not seen unless
            // LayoutStyle is set.
            _layoutStyle = s.layoutStyle;
        }

        public TickGraphicsSettings.LayoutStyle LayoutStyle
        {
            get
            {
                return _layoutStyle;
            }
            set
            {
                _layoutStyle = value;
            }
        }
    }
}
