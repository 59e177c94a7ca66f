using System.Collections.Generic;

namespace Velnonex.Data {
    /// <summary>
    /// 一つの購読者が必要とする（銘柄、データ種類）の組の集まりです。
    /// </summary>
    public class SubscribeRequest {
        private List<Stock> _stocks;
        private List<SubscribeDataKind> _kinds;

        public SubscribeRequest(Stock stock, SubscribeDataKind kind) : this(new Stock[] { stock }, kind) {
        }
        public SubscribeRequest(Stock stock, SubscribeDataKind kind1, SubscribeDataKind kind2) : this(stock, kind1) {
            Add(stock, kind2);
        }
        public SubscribeRequest(Stock[] stocks, SubscribeDataKind kind) {
            _stocks = new List<Stock>();
            _kinds = new List<SubscribeDataKind>();
            foreach (Stock s in stocks)
                Add(s, kind);
        }

        private void Add(Stock stock, SubscribeDataKind kind) {
            _stocks.Add(stock);
            _kinds.Add(kind);
        }

        public int Count { get { return _stocks.Count; } }
        public Stock StockAt(int index) { return _stocks[index]; }
        public SubscribeDataKind KindAt(int index) { return _kinds[index]; }
    }
}
