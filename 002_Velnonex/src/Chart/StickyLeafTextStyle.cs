/*
 * Leaf text style; TitleOnly is 1 here but 2 in StickyTextStyle.
 */
namespace Velnonex.Chart {
    public enum StickyLeafTextStyle {
        Normal,
        TitleOnly,
        TitleAndBody
    }
}
