/*
 * Holds the data behind a gradient chart: one item per displayed stock and one relative-line
 * function per reference stock. StartSubscribe builds both lists and registers the document for
 * quotes. The data manager then reports progress and completion through the subscriber methods. On
 * completion the build is marshalled to the main window, where each item gets a static chart with
 * the relative lines pivoted at a bar chosen from preferences, and its image is rendered.
 * StartSubscribe must run before Items, Dispose or the Get methods, since it creates the lists.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Poderosa;
using Velnonex.Chart;
using static Velnonex.Chart.CurrencySetEditor;
using Velnonex.Data;
using Velnonex.Environment;
using Velnonex.FigureBoard;
using Velnonex.Drawing;
using Velnonex.Values;

namespace Velnonex.GradientChart {
    class GradientChartDocument : VelnonexDocumentBase, IRealTimeDataSubscriber {

        private GradientChartSession _session;

        private List<GradientChartDocumentItem> _items;
        /// <summary>
        /// Index i here matches index i of the quotes resolved in MainThreadSubscribeComplete.
        /// </summary>
        private List<RelativeStockFunction> _relativeFunctions;
        /// <summary>
        /// Width and pivot used by the last build; the session compares them with current
        /// preferences to decide on a rebuild.
        /// </summary>
        private int _imageWidth;
        private RelativeChartPivot _pivot;

        private SubscribeRequest _subscribeRequest;

        public GradientChartDocument(GradientChartSession session) {
            _session = session;
            _notifyDelegate = new DataThreadToMainThread(NotifyToMainThread);
        }
        public IEnumerable<GradientChartDocumentItem> Items {
            get {
                return _items;
            }
        }
        public GradientChartDocumentItem GetItemAt(int index) {
            return _items[index];
        }
        public IEnumerable<Velnonex.Chart.RelativeStockFunction> RelativeStockFunctions {
            get {
                return _relativeFunctions;
            }
        }
        public int ImageWidth {
            get {
                return _imageWidth;
            }
        }
        public RelativeChartPivot RelativeChartPivot {
            get {
                return _pivot;
            }
        }

        /// <summary>
        /// Repaints the view so that a new status or new images show; nothing happens while the
        /// view has no container.
        /// </summary>
        private void NotifyToMainThread() {
            Control c = _session.VelnonexViewContent.ContainerControl;
            if (c != null) c.Invalidate();
        }

        /// <summary>
        /// Reference stocks missing from the caller's stocks list are added to that list, so one
        /// request covers both, while _items holds only the original stocks.
        /// </summary>
        public void StartSubscribe(List<Stock> stocks, List<ReferenceStockTag> refrences) {
            _items = new List<GradientChartDocumentItem>();
            _relativeFunctions = new List<RelativeStockFunction>();

            _documentStatusMessage = "";
            //サイトのブリセットに指定されている通貨、通貨ペアから、GradientChartDocumentItemを構築
            foreach (Stock stock in stocks) {
                _items.Add(new GradientChartDocumentItem(stock));
            }
            //サイトの設定に入っている評価関数から、通貨ペアを構築
            foreach (ReferenceStockTag tag in refrences) {
                RelativeStockFunction fun = new RelativeStockFunction();
                fun.Stock = tag._stock; //ここが別のQuoteProividerから拾っているQuoteと認識すべきQuoteのキー
                fun.PenStyle = new BPenStyle(tag._color, BPenStyle.DashStyle.Solid, 1);
                fun.Body = ReferencingStockEvaluator.CloseDelegate;
                _relativeFunctions.Add(fun);

                if (!stocks.Contains(tag._stock)) stocks.Add(tag._stock);
            }

            _documentStatus = VelnonexDocumentStatus.Loading;
            {
                SubscribeDataKind kind = _session.QuoteUnit == Quote.QuoteUnit.Hourly ? SubscribeDataKind.HourlyQuote : SubscribeDataKind.DailyQuote;
                _subscribeRequest = new SubscribeRequest(stocks.ToArray(), kind);
                VelnonexRoot.DataSubscriberManager.AddRealtimeSubscriber(this, _subscribeRequest);
            }
        }
        public void Dispose() {
            foreach (GradientChartDocumentItem item in _items) {
                item.Dispose();
            }
        }

        public int ThinningTime {
            get {
                return 0;
            }
        }
        public void RealTimeProcess(Velnonex.Data.DataProcessArg arg) {

        }
        void IStockBasedDataSubscriber.NotifyStartReload() {
            _documentStatus = VelnonexDocumentStatus.Loading;
            _documentStatusMessage = "";
        }
        /// <summary>
        /// Failed partial loads leave the status alone; each successful one names the stock in the
        /// status message and repaints.
        /// </summary>
        void IStockBasedDataSubscriber.NotifyPartialSubscribe(Stock stock, SubscribeDataKind kind, AsyncOpResult result) {
            if (result == AsyncOpResult.Succeeded) {
                _documentStatus = VelnonexDocumentStatus.Loading;
                _documentStatusMessage = string.Format("{0} のデータをロード中...", stock.Profile.Name);
                NotifyToMainThread();
            }
        }
        /// <summary>
        /// The early return keeps a second completion from rebuilding. Invoke blocks until the
        /// main-thread build ends, so Available is set only afterwards. It is set even when the
        /// build failed, because the build catches and reports its own exceptions.
        /// </summary>
        void IStockBasedDataSubscriber.SubscribeComplete() {
            if (_documentStatus == VelnonexDocumentStatus.Available) return;

            VelnonexPlugin.Instance.MainWindow.Invoke(new VoidVoidDelegate(MainThreadSubscribeComplete));

            _documentStatus = VelnonexDocumentStatus.Available;
        }

        //Invokeされためにメインスレッドで走る
        private void MainThreadSubscribeComplete() {
            try {
                List<Quote> relative_quotes = new List<Quote>();
                // relative_quotes[i] belongs to _relativeFunctions[i].
                for (int i = 0; i < _relativeFunctions.Count; i++) relative_quotes.Add(LookupQuote(_relativeFunctions[i].Stock)); //何回も解決してはリーズナブルでない

                _imageWidth = FigureBoard.FXFigureBoardPlugin.Instance.Preferences.ImageWidth;
                // Height is four fifths of width, e.g. a width of 300 gives 240.
                int image_h= _imageWidth * 4 / 5;

                _pivot = FigureBoard.FXFigureBoardPlugin.Instance.Preferences.RelativeChartPivot;
                // Chooses how many bars back from the newest the relative lines are pivoted: Begin
                // uses the full width (the image's left edge), Center half of it, and any other
                // value the last bar.
                int bar_offset = _pivot == RelativeChartPivot.Begin ? _imageWidth :
                                 _pivot == RelativeChartPivot.Center ? _imageWidth / 2 : 
                                                                       1;

                lock (this) {
                    foreach (GradientChartDocumentItem item in _items) {
                        item.Dispose();
                        Quote quote = LookupQuote(item.Stock);
                        Velnonex.Chart.StaticChartDocument sc = new Velnonex.Chart.StaticChartDocument(quote.Unit);

                        for (int i = 0; i < _relativeFunctions.Count; i++) {
                            // With 1000 bars and width 300, Begin reads index 700, Center reads
                            // 850 and any other pivot reads 999; when no candle comes back, the
                            // function is left off this item's chart.
                            Candle c = quote.CandleAtOrNull(quote.Count - bar_offset);
                            if (c != null) {
                                int ot = c.RawTime;
                                // Each indicator takes the current indicator count as its index,
                                // so the functions fill consecutive slots, each anchored at the
                                // pivot candle's raw time.
                                RuntimeIndicator ri = _relativeFunctions[i].CreateRuntimeIndicator(relative_quotes[i], sc.Indicators.ElementCount, ot);
                                sc.Indicators.AddIndicator(ri);
                            }
                        }
                        // Creation is completed and the item's stock and quote are attached before
                        // rendering, because CreateImage reads the section info and source quote.
                        sc.CompleteCreation();
                        sc.ForcedSubscribeComplete(item.Stock, quote); //ドキュメントの完成
                        item.CreateImage(sc, _imageWidth, image_h);
                    }
                }
            }
            catch (Exception ex) {
                RuntimeUtil.ReportException(ex);
            }
        }
        /// <summary>
        /// Daily sessions read date-based daily quotes without split reflection; every other unit
        /// reads the hourly provider with argument 1.
        /// </summary>
        private Quote LookupQuote(Stock stock) {
            if (_session.QuoteUnit == Quote.QuoteUnit.Daily) return VelnonexRoot.DateBasedQuoteProvider.GetActive(stock, Quote.QuoteUnit.Daily, SplitReflection.None);
            else return VelnonexRoot.HourlyBasedQuoteProvider.GetActive(stock, 1);
        }
        public void SubscribeFailed(string reason) {
            DefaultSubscribeFailed(reason);
        }
        /// <summary>
        /// Returns only the displayed stocks; reference stocks added to the subscription are left
        /// out.
        /// </summary>
        public List<Stock> GetStockList() {
            List<Stock> l = new List<Stock>();
            foreach (GradientChartDocumentItem item in _items) {
                l.Add(item.Stock);
            }
            return l;
        }
        /// <summary>
        /// Rebuilds tags from each function's stock and pen colour, reversing what StartSubscribe
        /// does.
        /// </summary>
        public List<ReferenceStockTag> GetReferenceStockTags() {
            List<ReferenceStockTag> l = new List<ReferenceStockTag>();
            foreach (RelativeStockFunction fun in _relativeFunctions) {
                l.Add(new ReferenceStockTag(fun.Stock, fun.PenStyle.color));
            }
            return l;
        }
    }
}
