using Poderosa.Util;

namespace Velnonex.Data {
    /// <summary>
    /// 上場市場です。Bは指数などの市場を持たないもの。大文字の名前は同じ値の別名です。
    /// </summary>
    [EnumDesc(typeof(StockExchange))]
    public enum StockExchange {
        [EnumValue(Description = "東証")]
        T,
        [EnumValue(Description = "大証")]
        O,
        [EnumValue(Description = "ジャスダック")]
        J,
        [EnumValue(Description = "指数")]
        B,
        [EnumValue(Description = "名証")]
        Nagoya,
        [EnumValue(Description = "福証")]
        Fukuoka,
        [EnumValue(Description = "札証")]
        Sapporo,
        [EnumValue(Description = "ヘラクレス")]
        Hercules,

        TOKYO = T,
        OSAKA = O,
        JASDAQ = J,
        NAGOYA = Nagoya,
        FUKUOKA = Fukuoka
    }
}
