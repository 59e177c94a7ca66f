using System.IO;
using Brarevan.ORT;
using Velnonex.Chart;
using Velnonex.Data;
using Velnonex.Environment;
using Velnonex.Values;
using Xunit;

namespace Velnonex.Tests
{
    // minute candles of a real-time chart, from ticks handed to the intraday provider as a data source does
    [Collection("VelnonexRoot")]
    public class RealTimeTests
    {
        static RealTimeTests()
        {
            VelnonexVersionInfo.Init(VelnonexEditions.WelvoTroPersonal, VelnonexVersionCategory.Regular);
            VelnonexEnvironmentParam p = new VelnonexEnvironmentParam();
            p.SetupForUnitTest();
            VelnonexRoot.Init(p);
            VelnonexRoot.DataSourceHost.Initialize(DemonstrationDataSource.Instance);
        }

        static int T(int h, int m, int s) { return h * 3600 + m * 60 + s; }

        static void AssertCandle(Candle c, int time, int open, int high, int low, int close, int volume)
        {
            Assert.Equal(time, c.Time);
            Assert.Equal(new int[] { open, high, low, close, volume }, new int[] { c.Open, c.High, c.Low, c.Close, c.Volume });
        }

        [Fact]
        public void FiveMinuteCandlesAreBuiltFromTheTicksOnceTheirMinutesAreFixed()
        {
            Stock stock = new RandomStock("テスト銘柄", "9999", 100, 1).Primary;
            IntraDayTradeProvider provider = VelnonexRoot.IntraDayTradeProvider;
            IntraDayTrade trade = null;
            string message = null;
            Assert.Equal(AsyncOpResult.Async, provider.Open(stock, ref trade, ref message));

            // today's history: 9:00-9:04 and 9:05-9:09, then the 9:10 minute still forming
            IIntraDayTradeHost host = provider;
            int[][] history = {
                new int[] { T(9, 0, 10), 100, 100 }, new int[] { T(9, 1, 30), 103, 200 }, new int[] { T(9, 3, 0), 98, 300 },
                new int[] { T(9, 4, 59), 101, 400 }, new int[] { T(9, 5, 20), 105, 500 }, new int[] { T(9, 7, 0), 104, 600 },
                new int[] { T(9, 10, 5), 110, 700 } };
            InitialPriceInfo info = new InitialPriceInfo();
            info.lastCloseValue = 99;
            info.longSwap = info.shortSwap = InitialPriceInfo.INVALID_SWAP;
            host.OnInitialPriceInfo(stock, IntraDayTradeInitMode.Ticks, history.Length, info);
            for (int i = 0; i < history.Length; i++)
                host.OnTickData(stock, i, history[i][0], history[i][1], history[i][2], 0);
            Assert.NotNull(provider.Lookup(stock));
            Assert.Equal(10, provider.Lookup(stock).Minutely.Count);

            // a 5-minute chart of a kit, without indicators, made as the session makes it
            ExtensionKit kit = new ExtensionKit("test");
            new XmlORReader("test", new StringReader("<tactico-extension id='test' version='1.0'><chart id='rt5' description='5分足' unit='minutely' scale='5'/></tactico-extension>"))
                .Read(VelnonexRoot.SchemaRoot.ExtensionKitSchema, kit);
            kit.Load();
            RealTimeChartDocument doc = new RealTimeChartDocument(5);
            doc.ConstructWithSchema(kit.chart[0]);
            doc.SetCurrentStock(stock);
            ((IStockBasedDataSubscriber)doc).SubscribeComplete();
            // the conversion leaves out the last bucket, complete or not
            Assert.Equal(1, doc.SourceQuote.Count);
            AssertCandle(doc.SourceQuote.CandleAt(0), T(9, 0, 0), 100, 103, 98, 101, 1000);

            doc.RealTimeProcess(new DataProcessArg(new BTime(T(9, 10, 6))));
            Assert.Equal(2, doc.SourceQuote.Count);
            AssertCandle(doc.SourceQuote.CandleAt(1), T(9, 5, 0), 105, 105, 104, 104, 1100);

            // live ticks: 9:11 fixes 9:10, 9:15 fixes 9:11 and the empty 9:12-9:14
            host.OnTickData(stock, 7, T(9, 11, 10), 111, 800, 0);
            host.OnTickData(stock, 8, T(9, 15, 2), 112, 900, 0);
            doc.RealTimeProcess(new DataProcessArg(new BTime(T(9, 15, 2))));
            Assert.Equal(3, doc.SourceQuote.Count);
            AssertCandle(doc.SourceQuote.CandleAt(2), T(9, 10, 0), 110, 111, 110, 111, 1500);
        }

        // a stock opened at the provider, whose data source then announces one tick of today's history
        static IIntraDayTradeHost OpenWithOneTickOfHistory(Stock stock)
        {
            IntraDayTrade trade = null;
            string message = null;
            VelnonexRoot.IntraDayTradeProvider.Open(stock, ref trade, ref message);
            IIntraDayTradeHost host = VelnonexRoot.IntraDayTradeProvider;
            InitialPriceInfo info = new InitialPriceInfo();
            info.lastCloseValue = 99;
            info.longSwap = info.shortSwap = InitialPriceInfo.INVALID_SWAP;
            host.OnInitialPriceInfo(stock, IntraDayTradeInitMode.Ticks, 1, info);
            return host;
        }

        // the current price board shows the time of the last trade as the provider records it
        [Fact]
        public void TheCurrentPriceTimeOfALiveTickReadsAsHoursAndMinutes()
        {
            Stock stock = new RandomStock("テスト銘柄", "9998", 100, 2).Primary;
            IntraDayTradeProvider provider = VelnonexRoot.IntraDayTradeProvider;
            IIntraDayTradeHost host = OpenWithOneTickOfHistory(stock);
            host.OnTickData(stock, 0, T(9, 0, 10), 100, 100, 0);
            host.OnTickData(stock, 1, T(9, 11, 10), 101, 200, 100.5);
            Assert.Equal("09:11", provider.Lookup(stock).CurrentPriceInfo.CurrentPriceTime.CurrentString);
        }

        // a tick at the close joins the day's last minute, which ends the day
        [Fact]
        public void AClosingTickJoinsTheLastMinuteAndEndsTheDay()
        {
            Stock stock = new RandomStock("テスト銘柄", "9997", 100, 3).Primary;
            IntraDayTradeProvider provider = VelnonexRoot.IntraDayTradeProvider;
            IIntraDayTradeHost host = OpenWithOneTickOfHistory(stock);
            host.OnTickData(stock, 0, T(14, 59, 10), 100, 100, 0);
            Assert.True(System.Threading.Tasks.Task.Run(() => host.OnTickData(stock, 1, T(15, 0, 0), 101, 200, 0)).Wait(10000));
            Candle last = provider.Lookup(stock).Minutely.LastCandle;
            Assert.Equal(new[] { T(14, 59, 0), 101 }, new[] { last.Time, last.Close });
        }
    }
}
