namespace Velnonex.Chart {
    /// <summary>
    /// 株価ボードでマウスホイールが回された時の動作状態を表します。
    /// </summary>
    public enum MouseWheelAction {
        /// <summary>
        /// マウスホイール回転で株価を切り替えます。
        /// </summary>
        SwitchStock,
        /// <summary>
        /// マウスホイール回転で株価チャートをスクロールします。
        /// </summary>
        Scroll
    }
}
