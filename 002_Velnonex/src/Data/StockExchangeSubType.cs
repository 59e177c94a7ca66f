using Poderosa.Util;

namespace Velnonex.Data {
    /// <summary>
    /// 市場の部です。大文字の名前は同じ値の別名です。
    /// </summary>
    [EnumDesc(typeof(StockExchangeSubType))]
    public enum StockExchangeSubType {
        [EnumValue(Description = "")]
        None,
        [EnumValue(Description = "一部")]
        Ichibu,
        [EnumValue(Description = "二部")]
        Nibu,
        [EnumValue(Description = "マザーズ")]
        Mothers,
        [EnumValue(Description = "ETF")]
        ETF,
        [EnumValue(Description = "REIT")]
        REIT,
        [EnumValue(Description = "アンビシャス")]
        Ambitious,
        [EnumValue(Description = "セントレックス")]
        Centrex,
        [EnumValue(Description = "Qボード")]
        QBoard,
        [EnumValue(Description = "")]
        Void,

        NONE = None,
        FIRST = Ichibu,
        SECOND = Nibu,
        MOTHERS = Mothers
    }
}
