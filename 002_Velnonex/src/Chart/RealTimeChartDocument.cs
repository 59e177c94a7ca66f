/*
 * Holds the real-time intraday chart data for one stock. It subscribes to live data, builds a
 * price record from minutely candles, grows that record as minutes arrive, and tracks free-line
 * crossings. Status moves to Loading when a stock is set or a reload starts, and to Complete in
 * SubscribeComplete, which looks up the intraday trade and ita and builds the record. For scales
 * above one minute, RealTimeProcess appends an aggregated candle only once every minute of its
 * bucket has arrived, working under a lock on the intraday trade.
 */
using System;
using System.Windows.Forms;
using Velnonex.Data;
using Velnonex.Values;
using Velnonex.Ordering;
using Velnonex.Environment;
using Velnonex.Drawing;
using Brarevan.LocationOperation;

namespace Velnonex.Chart {
	public class RealTimeChartDocument : IntraDayTradeBasedChartDocument, IRealTimeDataSubscriber {
		private SubscribeDataKind _subscribeDataKind;
		private FreeLineCrossChecker _freeLineCrossChecker;

		public RealTimeChartDocument(int scale) : base(scale) {
			_freeLineCrossChecker = new FreeLineCrossChecker(this);

			// The cross checker must exist before Init, because Init clears it. Init(null) leaves
			// the document Empty with no subscription.
			Init(null);
			_subscribeDataKind = SubscribeDataKind.Tick_VolOnly;
		}

		public FreeLineCrossChecker FreeLineCrossChecker {
			get { return _freeLineCrossChecker;  } 
		}

		public override void CompleteCreation() {
			base.CompleteCreation();
		}

		public override void SetCurrentStock(Stock stock) {
			// The previous stock is unsubscribed while _stock still refers to it, before the base
			// class switches stocks.
			if (_stock != null) { //reset for previous supply
				VelnonexRoot.DataSubscriberManager.RemoveRealTimeSubscriber(this);
			}
			base.SetCurrentStock(stock);
			Init(stock);
		}

		private void Init(Stock stock) {
			_sectionInfo = ChartSectionInfo.Empty;
			_freeLineCrossChecker.Clear();

			if (stock == null) {
				_intraDayTrade = null;
				_realtimeIta = null;
				_documentStatus = VelnonexDocumentStatus.Empty;
			} else {
				_documentStatus = VelnonexDocumentStatus.Loading;
				// FX editions, or a subscribe kind of IntraDay, request intraday data only.
				// Otherwise ita data is requested as well. With the constructor's Tick_VolOnly,
				// non-FX editions take the second branch.
				VelnonexRoot.DataSubscriberManager.AddRealtimeSubscriber(this,
					VelnonexVersionInfo.IsFXEdition || _subscribeDataKind == SubscribeDataKind.IntraDay ?
					new SubscribeRequest(stock, SubscribeDataKind.IntraDay) : new SubscribeRequest(stock, SubscribeDataKind.Ita, SubscribeDataKind.IntraDay));
			}
		}

		public override void Dispose() {
			base.Dispose();
			if (_stock != null) {
				VelnonexRoot.DataSubscriberManager.RemoveRealTimeSubscriber(this);
			}
			_documentStatus = VelnonexDocumentStatus.Empty;
		}

		#region IStockBasedDataSubscriber メンバ

		void IStockBasedDataSubscriber.NotifyPartialSubscribe(Stock stock, SubscribeDataKind kind, AsyncOpResult result) {
			if (result == AsyncOpResult.Async)
				_documentStatus = VelnonexDocumentStatus.Loading;
		}

		void IStockBasedDataSubscriber.NotifyStartReload() {
			_documentStatus = VelnonexDocumentStatus.Loading;
		}
		void IStockBasedDataSubscriber.SubscribeComplete() {
			// Skipping when already Complete avoids repeating the lookups and rebuilding the price
			// record.
			if (_documentStatus == VelnonexDocumentStatus.Complete)
				return;

			OnSubscribeComplete();

			_intraDayTrade = VelnonexRoot.IntraDayTradeProvider.Lookup(_stock);
			_realtimeIta = VelnonexRoot.ItaProvider.Lookup(_stock);

			ConcreteQuote src = _intraDayTrade.Minutely;
			// At scale 1 the price record is the minutely quote object itself. That is why
			// RealTimeProcess has nothing to aggregate and returns early for that scale.
			_priceRecord = (_scale == 1) ? src : QuoteConverter.ShrinkWithCompleteCandleOnly(src, _scale);
			_documentStatus = VelnonexDocumentStatus.Complete;
			_sectionInfo = ChartSectionInfo.Empty;
		}

		void IStockBasedDataSubscriber.SubscribeFailed(string reason) {
			DefaultSubscribeFailed(reason);
		}

		#endregion

		public override void ReloadQuote() {
			if (_stock != null) {
				IntraDayTrade idt = VelnonexRoot.IntraDayTradeProvider.Lookup(_stock);
				// When the lookup returns null, the previous price record and ita stay in place.
				if (idt != null) {//do not clear chart area
					_intraDayTrade = idt;
					_realtimeIta = VelnonexRoot.ItaProvider.Lookup(_stock);
					//conversion
					ConcreteQuote src = _intraDayTrade.Minutely;
					_priceRecord = (_scale == 1) ? src : QuoteConverter.ShrinkWithCompleteCandleOnly(src, _scale);
				}
			}
			_sectionInfo = ChartSectionInfo.Empty;
			base.ReloadQuote();
		}

		//Free Line
		public override void ClearFreeLineSet() {
			base.ClearFreeLineSet();
			_freeLineCrossChecker.Clear();
		}
		public override void OnFreeLineAdded(FreeLine newline) {
			base.OnFreeLineAdded(newline);
		}
		public override void OnFreeLineRemoved(FreeLine removedline) {
			base.OnFreeLineRemoved(removedline);
			_freeLineCrossChecker.RemoveLine(removedline);
		}

		public int ThinningTime {
			get { return 0; }
		}

		#region IRealTimeDataSubscriber
		public void RealTimeProcess(DataProcessArg arg) {
			// Crossings are checked on every real-time event, including at scale 1, before the
			// early return.
			_freeLineCrossChecker.OnDocumentEvent(); //NOTICE: FreeLine should NOT be added/removed after this point
			if (_scale <= 1)
				return;

			lock (_intraDayTrade) {
				ConcreteQuote src = _intraDayTrade.Minutely;
				// first_index is the number of minutes the first bucket lacks. Example: with
				// _scale 5 and a first candle at 32520 (9:02:00), 32520 % 300 = 120, and 120 / 60
				// gives 2.
				int first_index = (src.Count == 0) ? 0 : (src.CandleAt(0).Time % (_scale * 60)) / 60;//一本目が不足しているかどうか判定
				// Continuing that example with 3 minutely candles: 2 + 3 >= 5 is true, so bucket 0
				// is built from src[0] to src[2]. Then 5 >= 10 fails, so the loop waits until the
				// next bucket's last minute arrives.
				while ((first_index + src.Count) >= (_priceRecord.Count + 1) * _scale) {
					// Math.Max keeps the start at 0 for the short first bucket, whose computed
					// start is negative.
					int cur = Math.Max(0, _priceRecord.Count * _scale - first_index);
					Candle candle = new Candle(src.CandleAt(cur++));
					while (cur < (_priceRecord.Count + 1) * _scale - first_index) {
						candle.Update(src.CandleAt(cur++));
					}
					_priceRecord.Add(candle);
				}
			}
		}
		#endregion
	} //end of class
} //end of namespace
