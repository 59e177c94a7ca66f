/*
 * Implemented by objects that take a WebResponse through OnResponse.
 */
using System.Net;

namespace Velnonex.Data {
    /// <summary>
    /// ハートビートやログアウトなどの応答を受け取りたい相手が実装する
    /// デリゲートにしようと考えたが、型が共通なら自分でデリゲートを書けばよいのでインターフェイス
    /// </summary>
    public interface IWebResponseReceiver {
        void OnResponse(WebResponse response);
    }
}
