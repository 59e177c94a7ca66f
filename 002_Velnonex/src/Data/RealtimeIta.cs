using Velnonex.Values;

namespace Velnonex.Data {
    /// <summary>
    /// リアルタイムの気配です。プロバイダはAskWork/BidWorkに書き込み、更新イベントのたびに
    /// Ask/Bidへ写して、前回との差をAskMotion/BidMotionに作ります。
    /// </summary>
    public class RealtimeIta : StockPrimaryData {
        private Ita _askWork, _bidWork;
        private Ita _ask, _bid;
        private ItaMotion _askMotion, _bidMotion;

        public RealtimeIta(Stock stock, int size) : base(stock) {
            _askWork = new Ita(size, AskBid.Ask);
            _bidWork = new Ita(size, AskBid.Bid);
            _ask = new Ita(size, AskBid.Ask);
            _bid = new Ita(size, AskBid.Bid);
            _askMotion = new ItaMotion(size);
            _bidMotion = new ItaMotion(size);
        }

        public Ita AskWork { get { return _askWork; } }
        public Ita BidWork { get { return _bidWork; } }
        public Ita Ask { get { return _ask; } }
        public Ita Bid { get { return _bid; } }
        public ItaMotion AskMotion { get { return _askMotion; } }
        public ItaMotion BidMotion { get { return _bidMotion; } }

        /// <summary>
        /// 書き込み中の気配も公開済みの気配も空にします。
        /// </summary>
        public void Reset() {
            lock (this) {
                for (int i = 0; i < _askWork.Size; i++) {
                    _askWork.SetDirect(i, 0, 0, false);
                    _bidWork.SetDirect(i, 0, 0, false);
                }
                _ask.Import(_askWork);
                _bid.Import(_bidWork);
            }
        }

        /// <summary>
        /// 約定値と同じ値段の気配に約定の演出をつけます。
        /// </summary>
        public void SetupPriceEffect(int lastPrice) {
            lock (this) {
                SetupPriceEffect(_askMotion, lastPrice);
                SetupPriceEffect(_bidMotion, lastPrice);
            }
        }
        private static void SetupPriceEffect(ItaMotion motion, int lastPrice) {
            motion.ClearPriceEffect();
            SashineMotion m = motion.FindByPrice(lastPrice);
            if (m != null)
                m.PriceEffect = SashinePriceEffect.Active;
        }

        private void Publish() {
            lock (this) {
                _askMotion.Create(_ask, _askWork);
                _bidMotion.Create(_bid, _bidWork);
                _ask.Import(_askWork);
                _bid.Import(_bidWork);
            }
        }

        public override bool FireEventToSubscriberManager() {
            Publish();
            VelnonexRoot.DataSubscriberManager.ReserveExecByStock(_stock, SubscribeDataKind.Ita);
            return false;
        }

        public override void FireErrorEventToSubscriberManager(string msg) {
            VelnonexRoot.DataSubscriberManager.ReserveErrorByStock(_stock, SubscribeDataKind.Ita, msg);
        }
    }
}
