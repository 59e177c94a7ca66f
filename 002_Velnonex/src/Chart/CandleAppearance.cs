namespace Velnonex.Chart {
    /// <summary>
    /// 足表示状況列挙型です。
    /// </summary>
    public enum CandleAppearance {
        /// <summary>
        /// 足型で表示する一般的な表示です。
        /// </summary>
        Normal,
        /// <summary>
        /// 高値、終値を結ぶ直線、始値を表す短い直線で表示される棒グラフです。
        /// </summary>
        BarChart,
        /// <summary>
        /// 売買スプレッドを表示します。
        /// </summary>
        WithSpread
    }
}
