/*
 * Sector enum; each member carries a Japanese EnumValue description under EnumDesc. Members take
 * implicit values in declaration order, from UNKNOWN at 0 through SERVICE at 33. Inserting or
 * reordering members therefore changes the number of every member after that point.
 */
using Poderosa.Util;

namespace Velnonex.Data {
    /// <summary>
    /// 業種を表す列挙型です。
    /// </summary>
    [EnumDesc(typeof(MarketSectors))]
    public enum MarketSectors {
        /// <summary>
        /// UNKNOWN is zero, so a default MarketSectors value reads as UNKNOWN.
        /// </summary>
        [EnumValue(Description = "不明")]
        UNKNOWN,
        [EnumValue(Description = "水産・農林")]
        FISHING,
        [EnumValue(Description = "鉱業")]
        MINING,
        [EnumValue(Description = "建設")]
        CONSTRUCTION,
        [EnumValue(Description = "食品")]
        FOOD,
        [EnumValue(Description = "繊維")]
        FABRIC,
        [EnumValue(Description = "パルプ・紙")]
        PULP,
        [EnumValue(Description = "化学")]
        CHEMICAL,
        [EnumValue(Description = "医薬")]
        MEDICAL,
        [EnumValue(Description = "石油・石炭")]
        OIL,
        [EnumValue(Description = "ゴム")]
        RUBBER,
        [EnumValue(Description = "ガラス・土石")]
        CERAMIC,
        [EnumValue(Description = "鉄鋼")]
        IRON,
        [EnumValue(Description = "非鉄")]
        NONEMETAL,
        [EnumValue(Description = "金属")]
        METAL,
        [EnumValue(Description = "機械")]
        MACHINE,
        [EnumValue(Description = "電気機器")]
        ELECTRIC,
        [EnumValue(Description = "輸送用機器")]
        FREIGHTER_MACHINE,
        [EnumValue(Description = "精密")]
        PRECISIONS,
        [EnumValue(Description = "製造")]
        MANIFUCTURING,
        /// <summary>
        /// GAS is labeled with both electricity and gas.
        /// </summary>
        [EnumValue(Description = "電気・ガス")]
        GAS,
        [EnumValue(Description = "陸運")]
        LANDTRANSPORT,
        [EnumValue(Description = "海運")]
        MARINETRANSPORT,
        [EnumValue(Description = "空運")]
        AIRTRANSPORT,
        [EnumValue(Description = "倉庫")]
        STORAGE,
        [EnumValue(Description = "情報・通信")]
        COMMUNICATION,
        [EnumValue(Description = "卸売")]
        TRADEFARM,
        [EnumValue(Description = "小売")]
        RETAIL,
        [EnumValue(Description = "銀行")]
        BANK,
        [EnumValue(Description = "証券")]
        SECURITY,
        [EnumValue(Description = "保険")]
        INSUARANCE,
        [EnumValue(Description = "金融")]
        FINANCE,
        [EnumValue(Description = "不動産")]
        REALESTATES,
        /// <summary>
        /// SERVICE is last, at 33; sectors appended after it leave earlier values unchanged.
        /// </summary>
        [EnumValue(Description = "サービス")]
        SERVICE
    }
}
