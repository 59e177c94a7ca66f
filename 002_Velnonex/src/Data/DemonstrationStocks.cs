using System;
using System.Collections.Generic;
using System.Threading;

using Velnonex.Values;

namespace Velnonex.Data {
	/// <summary>
	/// デモンストレーション用のランダム銘柄を登録し、ローカル時計に合わせて約定を発生させる。
	/// 発生した約定は DemonstrationDataSource を通じて購読中の銘柄に配信される。
	/// </summary>
	public static class DemonstrationStocks {
		private static List<RandomStock> _stocks = new List<RandomStock>();
		private static Timer _feedTimer;
		private static int _lastTime;

		/// <summary>
		/// Registers the random stocks and starts a thread-pool timer that makes one trade per stock
		/// whenever the local clock has advanced, during trading hours only.
		/// </summary>
		public static void CreateAndStartRandomFeed() {
			if (_feedTimer != null) return;
			_stocks.Add(new RandomStock("ランダム銘柄A", "9991", 1000, 1));
			_stocks.Add(new RandomStock("ランダム銘柄B", "9992", 25000, 2));
			_stocks.Add(new RandomStock("ランダム銘柄C", "9993", 480, 3));
			foreach (RandomStock s in _stocks)
				VelnonexRoot.GlobalStockCollection.Add(s);

			_lastTime = -1;
			_feedTimer = new Timer(new TimerCallback(OnFeedTimer), null, 500, 500);
		}

		/// <summary>
		/// 9:00-11:00 and 12:30-15:00 (the close itself excluded), the times IntraDayTrade accepts
		/// for a Tokyo stock.
		/// </summary>
		private static bool IsTradingTime(Stock stock, int time) {
			StockExchange m = stock.Market;
			return (time >= MarketUtil.GetZenbaOpenTime(m).AsInt() && time < MarketUtil.GetZenbaCloseTime(m).AsInt())
				|| (time >= MarketUtil.GetGobaOpenTime(m).AsInt() && time < MarketUtil.GetGobaCloseTime(m).AsInt());
		}

		private static void OnFeedTimer(object state) {
			// A slow run makes the next callback return at once instead of running beside it.
			if (!Monitor.TryEnter(_stocks)) return;
			try {
				int time = VelnonexRoot.TimeManager.Current.AsInt();
				DemonstrationDataSource source = DemonstrationDataSource.Instance;
				// Opens waiting for their first data are served on every tick of the timer.
				source.DeliverInitialData();
				if (time == _lastTime) return;
				_lastTime = time;
				foreach (RandomStock s in _stocks) {
					if (!IsTradingTime(s.Primary, time)) continue;
					TickData t = s.NextTick(time);
					source.DeliverTick(s, t);
				}
			}
			catch (Exception ex) {
				Poderosa.RuntimeUtil.SilentReportException(ex);
			}
			finally {
				Monitor.Exit(_stocks);
			}
		}
	}
}
