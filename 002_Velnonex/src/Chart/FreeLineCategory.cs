/*
 * Free line kinds; Auto is an alias that shares Normal's value, zero.
 */
namespace Velnonex.Chart {
    public enum FreeLineCategory{
        Normal,
        AlertCrossing, //アラート（障害線）
        Auto = Normal
    }
}
