/*
 * Two calendars, Japan and WorldFX; every other name is an alias that shares one of these values,
 * zero or one.
 */
namespace Velnonex.Data {
    /// <summary>
    /// カレンダーの切替子です。国内市場のカレンダーと、世界のFX用のカレンダーを切り替えます。
    /// </summary>
    public enum MarketCalendar {
        Japan,
        WorldFX,
        TSE = Japan, TOKYO = Japan, TYO = Japan, Standard = Japan, NotSimultaneous = Japan,
        FXCalendar = WorldFX, FXMarket = WorldFX, Simultaneous = WorldFX, NY = WorldFX
    }
}
