namespace Velnonex.Chart {
    /// <summary>
    /// ビュー部分を表す列挙型です
    /// </summary>
    public enum ChartSectionType {
        /// <summary>
        /// 後方部分を表します。％でいえばInvalidPercent
        /// </summary>
        Backward, 
        Data,
        Space,
        Forward
    }

}
