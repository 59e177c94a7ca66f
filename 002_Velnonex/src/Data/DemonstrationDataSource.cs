using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Poderosa;

using Velnonex.Values;

namespace Velnonex.Data {
	/// <summary>
	/// デモンストレーション版の組み込みデータソース。ログインは即座に成功し、RandomStock の約定・板・気配を
	/// DemonstrationStocks のフィードから配信する。それ以外の銘柄は開けない。
	/// Opens answer Async; the first data is sent on the next feed tick, after the provider has
	/// marked the stock Preparing.
	/// </summary>
	public class DemonstrationDataSource : IDataSourceEnvironment, IIntraDayDataSource, IItaDataSource, ILightIntraDayTradeSource, IDataSourceConnectionInfo, IDataSourceAccountInfo {
		private static DemonstrationDataSource _instance = new DemonstrationDataSource();

		private IIntraDayTradeHost _tickHost;
		private IItaDataHost _itaHost;
		private ILightIntraDayTradeHost _lightHost;

		private List<Stock> _tickPending, _itaPending, _lightPending;
		private List<Stock> _tickOpen, _itaOpen, _lightOpen;
		private Random _random;
		private bool _tokuteiKouzaAvailable;

		public static DemonstrationDataSource Instance {
			get {
				return _instance;
			}
		}

		private DemonstrationDataSource() {
			_tickPending = new List<Stock>();
			_itaPending = new List<Stock>();
			_lightPending = new List<Stock>();
			_tickOpen = new List<Stock>();
			_itaOpen = new List<Stock>();
			_lightOpen = new List<Stock>();
			_random = new Random(0);
		}

		#region IDataSourceEnvironment
		public int CurrentDate {
			get { return BDate.DateTimeToInt(DateTime.Today); }
		}
		public bool IsStockCacheFileAvailable {
			get { return false; }
		}
		public IDataSourceConnectionInfo ConnectionInfo {
			get { return this; }
		}
		public IIntraDayDataSource TickDataSource {
			get { return this; }
		}
		public IItaDataSource ItaDataSource {
			get { return this; }
		}
		public ILightIntraDayTradeSource IndexDataSource {
			get { return this; }
		}
		/// <summary>
		/// The demonstration takes no orders.
		/// </summary>
		public Velnonex.Ordering.IOrderDataSource OrderDataSource {
			get { return null; }
		}
		public IDataSourceAccountInfo AccountInfo {
			get { return this; }
		}

		/// <summary>
		/// No dialog: the login succeeds at once. BeginLogin is not called because it empties the
		/// stock list, which this source does not fill again. The time passed keeps the local clock
		/// where it is.
		/// </summary>
		public DialogResult ShowLoginDialog(Form parent, string inital_account, string initial_password) {
			IDataSourceHost host = VelnonexRoot.DataSourceHost;
			host.CompleteAsyncLogin(AsyncOpResult.Succeeded, VelnonexRoot.TimeManager.Current.AsInt() + VelnonexRoot.FixedPreferences.QuoteTimeMargin, null);
			return DialogResult.OK;
		}
		public void Logout() {
		}
		public void EnterToOfflineMode() {
		}
		public void DisconnectStream() {
		}
		public AsyncOpResult ResumeStream(ref string message) {
			((IDataSourceHost)VelnonexRoot.DataSourceHost).CompleteResumeStream(AsyncOpResult.Succeeded, null);
			return AsyncOpResult.Succeeded;
		}
		public void SendStreamHeartBeat() {
		}
		public void SendWebHeartBeat() {
		}
		#endregion

		#region IDataSourceConnectionInfo, IDataSourceAccountInfo
		// Intervals of 0 turn the heartbeats off.
		public int StreamHeartBeatInterval {
			get { return 0; }
		}
		public int WebHeartBeatInterval {
			get { return 0; }
		}
		public int OrderStatusRefreshSuppressTime {
			get { return 0; }
		}
		public bool TokuteiKouzaAvailable {
			get { return _tokuteiKouzaAvailable; }
			set { _tokuteiKouzaAvailable = value; }
		}
		#endregion

		#region the three stream sources
		/// <summary>
		/// The same object serves the three providers; each one registers itself here.
		/// </summary>
		public void Prepare(IPrimaryStreamDataHostBase site) {
			if (site is IIntraDayTradeHost) _tickHost = (IIntraDayTradeHost)site;
			if (site is IItaDataHost) _itaHost = (IItaDataHost)site;
			if (site is ILightIntraDayTradeHost) _lightHost = (ILightIntraDayTradeHost)site;
		}
		public void Terminate() {
		}

		public AsyncOpResult OpenTickData(Stock stock, ref string message) {
			return Open(_tickPending, stock, ref message);
		}
		public void CloseTickData(Stock stock) {
			Close(_tickPending, _tickOpen, stock);
		}
		public AsyncOpResult OpenItaData(Stock stock, ref string message) {
			return Open(_itaPending, stock, ref message);
		}
		public void CloseItaData(Stock stock) {
			Close(_itaPending, _itaOpen, stock);
		}
		public AsyncOpResult OpenLightIntraDayTrade(Stock stock, ref string message) {
			return Open(_lightPending, stock, ref message);
		}
		public void CloseLightIntraDayTrade(Stock stock) {
			Close(_lightPending, _lightOpen, stock);
		}

		private AsyncOpResult Open(List<Stock> pending, Stock stock, ref string message) {
			if (!(stock.Profile is RandomStock)) {
				message = string.Format("{0} はデモンストレーション用の銘柄ではありません", stock.Profile.Code);
				return AsyncOpResult.Failed;
			}
			lock (this) {
				pending.Add(stock);
			}
			return AsyncOpResult.Async;
		}
		private void Close(List<Stock> pending, List<Stock> open, Stock stock) {
			lock (this) {
				pending.Remove(stock);
				open.Remove(stock);
			}
		}

		public IAdaptable GetAdapter(Type adapter) {
			return BUtil.DefaultGetAdapter(this, adapter);
		}
		#endregion

		#region feeding (called from the DemonstrationStocks timer)
		/// <summary>
		/// Sends what each waiting open needs to complete: today's ticks so far, the full board,
		/// or the previous close.
		/// </summary>
		internal void DeliverInitialData() {
			Stock[] ticks, itas, lights;
			lock (this) {
				ticks = _tickPending.ToArray(); _tickPending.Clear();
				itas = _itaPending.ToArray(); _itaPending.Clear();
				lights = _lightPending.ToArray(); _lightPending.Clear();
			}
			foreach (Stock stock in ticks) {
				RandomStock rs = (RandomStock)stock.Profile;
				InitialPriceInfo info = new InitialPriceInfo();
				info.lastCloseValue = rs.LastClose;
				info.longSwap = InitialPriceInfo.INVALID_SWAP;
				info.shortSwap = InitialPriceInfo.INVALID_SWAP;
				int n = rs.TickCount;
				_tickHost.OnInitialPriceInfo(stock, IntraDayTradeInitMode.Ticks, n, info);
				double amount = 0, volume = 0;
				for (int i = 0; i < n; i++) {
					TickData t = rs.TickAt(i);
					amount += (double)t.Price * t.Volume;
					volume += t.Volume;
					_tickHost.OnTickData(stock, i, t.Time, t.Price, t.Volume, amount / volume);
				}
				lock (this) {
					_tickOpen.Add(stock);
				}
			}
			foreach (Stock stock in itas) {
				SendIta(stock, ((RandomStock)stock.Profile).CurrentPrice);
				lock (this) {
					_itaOpen.Add(stock);
				}
			}
			foreach (Stock stock in lights) {
				_lightHost.SetInitialData(stock, ((RandomStock)stock.Profile).LastClose, true);
				lock (this) {
					_lightOpen.Add(stock);
				}
			}
		}

		/// <summary>
		/// Passes a new trade to whichever streams of the stock are open.
		/// </summary>
		internal void DeliverTick(RandomStock rs, TickData t) {
			Stock stock = rs.Primary;
			bool tick, ita, light;
			lock (this) {
				tick = _tickOpen.Contains(stock);
				ita = _itaOpen.Contains(stock);
				light = _lightOpen.Contains(stock);
			}
			if (tick)
				_tickHost.OnTickData(stock, rs.TickCount - 1, t.Time, t.Price, t.Volume, rs.VWAP);
			if (ita)
				SendIta(stock, t.Price);
			if (light)
				_lightHost.OnAskBid(stock, t.Time, rs.LastClose, MarketUtil.YobineIncrement(stock, t.Price), t.Price, true);
		}

		/// <summary>
		/// A board of ItaSize steps on each side of price, index 0 being the best quote, with random
		/// volumes.
		/// </summary>
		private void SendIta(Stock stock, int price) {
			int size = MarketUtil.ItaSize(stock);
			int ask = price, bid = price;
			for (int i = 0; i < size; i++) {
				ask = MarketUtil.YobineIncrement(stock, ask);
				_itaHost.OnPartialItaData(stock, AskBid.Ask, i, true, ask, (_random.Next(50) + 1) * stock.VolumeUnit, SashineRemark.None);
				bid = MarketUtil.YobineDecrement(stock, bid);
				_itaHost.OnPartialItaData(stock, AskBid.Bid, i, bid > 0, bid, (_random.Next(50) + 1) * stock.VolumeUnit, SashineRemark.None);
			}
			_itaHost.EndItaUpdate(stock);
		}
		#endregion
	}
}
