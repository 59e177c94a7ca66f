/*
 * Draw style for each indicator line group: Normal, or Bar.
 */
namespace Velnonex.Chart {
    /// <summary>
    /// インジケータの各線群の描画スタイルです
    /// </summary>
    public enum IndicatorElementGraphStyle {
        Normal,
        Bar
    }
}
