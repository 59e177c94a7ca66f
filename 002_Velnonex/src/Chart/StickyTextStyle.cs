/*
 * Here TitleAndBody is 1 and TitleOnly is 2, the reverse of StickyLeafTextStyle.
 */
namespace Velnonex.Chart {
    /// <summary>
    /// ICustomCodeStickyが固有で持つスティッキーリーフのスタイルを表わすenum
    /// </summary>
    public enum StickyTextStyle {
        Normal,
        TitleAndBody,
        TitleOnly
    }
}
