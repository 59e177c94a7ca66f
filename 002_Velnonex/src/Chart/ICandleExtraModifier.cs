/*
 * Lets a helper decide, candle by candle, whether a candle is highlighted.
 */
using Velnonex.Values;

namespace Velnonex.Chart {
    /// <summary>
    /// チャートのローソク足に対して追加情報（時間情報・引け情報といった一般的なもの）
    /// で上書きしたい場合に使われるユーティリティインターフェイス
    /// </summary>
    public interface ICandleExtraModifier  {
        bool IsHighlight(Candle candle);
    }
}
