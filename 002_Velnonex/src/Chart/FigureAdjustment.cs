/*
 * Chooses between showing stored figures unchanged and adjusting prices only.
 */
namespace Velnonex.Chart {
    public enum FigureAdjustment {
        None, //ドライブに入っているデータをそのまま表示
        Price //株価のみ修正
    }
}
