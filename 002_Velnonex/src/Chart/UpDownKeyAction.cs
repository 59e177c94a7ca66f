namespace Velnonex.Chart {
    /// <summary>
    /// 株価ボードで↑，↓が押された時の動作状態を表します。
    /// </summary>
    public enum UpDownKeyAction {
        /// <summary>
        /// 日足、週足などの足名を切り替えます。
        /// </summary>
        SwitchTab,
        /// <summary>
        /// 株価を切り替えます。
        /// </summary>
        SwitchStock,
        TabSwitch = SwitchTab,
        MoveTab = SwitchTab
    }
}
