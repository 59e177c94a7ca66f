using Poderosa;

namespace Velnonex.Data {
    /// <summary>
    /// IItaDataSourceから気配の更新を受ける側です。OnPartialItaDataで書き込み、EndItaUpdateで公開します。
    /// </summary>
    public interface IItaDataHost : IPrimaryStreamDataHostBase, IAdaptable {
        void OnConnectFailed(Stock stock, string message);
        void OnPartialItaData(Stock stock, Velnonex.Values.AskBid askbid, int index, bool visible, int price, int volume, SashineRemark remark);
        void EndItaUpdate(Stock stock);
        void SetItaAll(Stock stock, Ita ask, Ita bid);
    }
}
