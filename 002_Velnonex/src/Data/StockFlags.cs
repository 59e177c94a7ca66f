using System;

namespace Velnonex.Data {
    /// <summary>
    /// 上場ごとのフラグです。Ippan/Seido/Taisyakuは信用取引の区分（一般・制度・貸借）。
    /// </summary>
    [Flags]
    public enum StockFlags {
        None = 0,
        Obsolete = 0x01,
        Ippan = 0x02,
        Seido = 0x04,
        Taisyaku = 0x08,

        NONE = None,
        ISSUE_TA = Taisyaku
    }
}
