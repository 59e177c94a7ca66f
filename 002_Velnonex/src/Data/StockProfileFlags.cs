using System;

namespace Velnonex.Data {
    /// <summary>
    /// 銘柄プロファイルのフラグです。F1/F2/F4はFigureMask内の別々のビットで、価格の小数点以下の桁数を表します。
    /// REGARD_IN_MULTISTOCKはNikkei225の別名です。ONLINE(日足ファイルの銘柄)の値段は1/10円単位で読まれるのでF1を含みます。
    /// </summary>
    [Flags]
    public enum StockProfileFlags {
        None = 0,
        Hidden = 0x01,
        Transient = 0x02,
        Currency = 0x04,
        Future = 0x08,
        Combined = 0x10,
        IgnoreVolume = 0x20,
        Nikkei225 = 0x40,

        F1 = 0x100,
        F2 = 0x200,
        F4 = 0x400,
        FigureMask = 0x700,

        FXSwapScale2 = 0x1000,
        DerivativeMask = Future,

        ONLINE = 0x10000 | F1,
        BUILTIN = 0x20000,
        ONLY_MARKET_OPENDATES = 0x40000,
        REGARD_IN_MULTISTOCK = Nikkei225
    }
}
