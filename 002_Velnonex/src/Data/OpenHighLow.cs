/*
 * The kind argument of IIntraDayTradeHost.OnOpenHighLow: Open, High or Low.
 */
using Poderosa.Util;

namespace Velnonex.Data {

    /// <summary>
    /// 始値の変更か、高値・安値の更新かを表す列挙型です。価格情報を表示する板情報で用いられます
    /// </summary>
    public enum OpenHighLow {
        Open,
        High,
        Low
    }
}
