using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Poderosa.Util;
using Velnonex.Data;
using Velnonex.Values;
using Xunit;

namespace Velnonex.Tests
{
    // the daily quote set a chart reads: weekly and monthly derived from the daily, splits applied on request
    [Collection("VelnonexRoot")]
    public class DataTests
    {
        // 2024-01-29 (Mon) .. 2024-02-06 (Tue): one week over the month end, and the next week
        static readonly int[][] Days = {
            new[] { 20240129, 1000, 1050,  990, 1020, 100 },
            new[] { 20240130, 1020, 1080, 1010, 1070, 200 },
            new[] { 20240131, 1070, 1075,  960,  980, 300 },
            new[] { 20240201,  980, 1000,  970,  995, 400 },
            new[] { 20240202,  995, 1110,  990, 1100, 500 },
            new[] { 20240205, 1100, 1120, 1090, 1095, 600 },
            new[] { 20240206, 1095, 1130, 1060, 1065, 700 },
        };

        static DateBasedQuoteSet LoadedSet(SplitInfo[] splits)
        {
            BasicStockProfile profile = new BasicStockProfile("テスト銘柄", "1301", StockProfileFlags.None, 1000);
            profile.SplitInfo = splits;
            Stock stock = profile.CreatePrimary(StockExchange.T, StockExchangeSubType.Ichibu, StockFlags.None);
            ConcreteQuote daily = new ConcreteQuote(Quote.QuoteUnit.Daily, 1);
            foreach (int[] d in Days)
                daily.Add(d[0], d[1], d[2], d[3], d[4], d[5], 0, 0);
            DateBasedQuoteSet set = new DateBasedQuoteSet(stock);
            set.SetCompleteDaily(daily);
            return set;
        }

        static void AssertCandle(Candle c, int date, int open, int high, int low, int close, int volume)
        {
            Assert.Equal(new[] { date, open, high, low, close, volume }, new[] { c.RawTime, c.Open, c.High, c.Low, c.Close, c.Volume });
        }

        [Fact]
        public void WeeklyAndMonthlyCandlesJoinTheKnownDays()
        {
            DateBasedQuoteSet set = LoadedSet(null);

            Quote weekly = set.GetOrCreate(Quote.QuoteUnit.Weekly, SplitReflection.Reflected);
            Assert.Equal(2, weekly.Count);
            AssertCandle(weekly.CandleAt(0), 20240129, 1000, 1110, 960, 1100, 1500);
            AssertCandle(weekly.CandleAt(1), 20240205, 1100, 1130, 1060, 1065, 1300);

            Quote monthly = set.GetOrCreate(Quote.QuoteUnit.Monthly, SplitReflection.Reflected);
            Assert.Equal(2, monthly.Count);
            AssertCandle(monthly.CandleAt(0), 20240129, 1000, 1080, 960, 980, 600);
            AssertCandle(monthly.CandleAt(1), 20240201, 980, 1130, 970, 1065, 2200);
        }

        // a currency keeps its spread where a stock keeps its volume and its swaps where a stock keeps its credit
        // balances: the week's candle takes the last day's spread and the sum of the days' swaps
        [Fact]
        public void ACurrencysWeeklyCandleTakesTheLastSpreadAndTheSummedSwaps()
        {
            BasicStockProfile profile = new BasicStockProfile("米ドル/円", "USDJPY", StockProfileFlags.Currency, 1);
            Stock stock = profile.CreatePrimary(StockExchange.T, StockExchangeSubType.None, StockFlags.None);
            ConcreteQuote daily = new ConcreteQuote(Quote.QuoteUnit.Daily, 1);
            for (int i = 0; i < 5; i++)
                daily.Add(Days[i][0], Days[i][1], Days[i][2], Days[i][3], Days[i][4], 3 + i, 10 * (i + 1), -20 * (i + 1));
            DateBasedQuoteSet set = new DateBasedQuoteSet(stock);
            set.SetCompleteDaily(daily);

            Candle week = set.GetOrCreate(Quote.QuoteUnit.Weekly, SplitReflection.None).CandleAt(0);
            Assert.Equal(new[] { 1000, 1110, 960, 1100, 7, 150, -300 }, new[] { week.Open, week.High, week.Low, week.Close, week.Volume, week.CreditLong, week.CreditShort });
        }

        [Fact]
        public void ASplitHalvesEarlierPricesAndDoublesTheirVolumeOnlyWhenReflected()
        {
            DateBasedQuoteSet set = LoadedSet(new[] { new SplitInfo(20240201, 2.0) });

            Quote reflected = set.GetOrCreate(Quote.QuoteUnit.Daily, SplitReflection.Both);
            AssertCandle(reflected.CandleAt(0), 20240129, 500, 525, 495, 510, 200);
            AssertCandle(reflected.CandleAt(2), 20240131, 535, 537, 480, 490, 600);
            AssertCandle(reflected.CandleAt(3), 20240201, 980, 1000, 970, 995, 400);

            Quote raw = set.GetOrCreate(Quote.QuoteUnit.Daily, SplitReflection.None);
            AssertCandle(raw.CandleAt(0), 20240129, 1000, 1050, 990, 1020, 100);

            // the weekly candle over the split date joins adjusted and unadjusted days
            AssertCandle(set.GetOrCreate(Quote.QuoteUnit.Weekly, SplitReflection.Both).CandleAt(0), 20240129, 500, 1110, 480, 1100, 2100);
        }

        // a chart's part as the subscriber engine sees it: told once of the end of its subscription
        class Subscriber : IRealTimeDataSubscriber
        {
            public bool Done, Completed;
            public string Failure;
            public DataThreadToMainThread NotifyDelegate { get { return null; } }
            public void SubscribeComplete() { Completed = true; Done = true; }
            public void SubscribeFailed(string reason) { Failure = reason; Done = true; }
            public void NotifyPartialSubscribe(Stock stock, SubscribeDataKind kind, AsyncOpResult result) { }
            public void NotifyStartReload() { }
            public int ThinningTime { get { return 0; } }
            public void RealTimeProcess(DataProcessArg arg) { }
        }

        // in the started program (the personal edition's daily files under its data folder): a (stock, DailyChart)
        // subscription through the engine, waited for while the program's messages are handled; a failure ends when
        // the program's error boxes have been shown (they are closed here)
        static Subscriber SubscribeDaily(string name, string code, bool writeDailyFile, Func<Stock, Quote> read, out Quote quote, List<string> errors)
        {
            Subscriber subscriber = new Subscriber();
            Quote loaded = null;
            ProgramStart.Run(name, new[] { "zenmelio.tactico", "jp.co.dravavan.tactico.figureBoard", "jp.co.dravavan.tactico.alert", "jp.co.dravavan.tactico.ordering" },
                delegate(Poderosa.Plugins.IPoderosaWorld world, Form main) {
                    string daily = Path.Combine(VelnonexRoot.PathInfo.DataHomeDir, "daily");
                    Directory.CreateDirectory(daily);
                    if (writeDailyFile)
                        File.WriteAllBytes(Path.Combine(daily, code), ScreeningTests.DailyFile(Days).ToArray());
                    Stock stock = new BasicStockProfile("テスト銘柄", code, StockProfileFlags.None, 1000).CreatePrimary(StockExchange.T, StockExchangeSubType.Ichibu, StockFlags.None);
                    EventHandler closer = delegate {
                        Form f = Application.OpenForms[Application.OpenForms.Count - 1];
                        if (f != main) {
                            errors.Add(f.Text);
                            f.Close();
                        }
                    };
                    Application.Idle += closer;
                    VelnonexRoot.DataSubscriberManager.AddRealtimeSubscriber(subscriber, new SubscribeRequest(stock, SubscribeDataKind.DailyChart));
                    // a failure's error boxes (the engine shows more than one) all come before the end: one quiet second after the last
                    DateTime limit = DateTime.Now.AddSeconds(30), quiet = limit;
                    for (int shown = 0; !subscriber.Completed && DateTime.Now < limit; ) {
                        if (errors.Count != shown) {
                            shown = errors.Count;
                            quiet = DateTime.Now.AddSeconds(1);
                        }
                        else if (subscriber.Done && shown > 0 && DateTime.Now > quiet)
                            break;
                        Application.DoEvents();
                        Application.RaiseIdle(EventArgs.Empty); // (Mono's DoEvents raises no Idle, where the error box is shown)
                        Thread.Sleep(20);
                    }
                    Application.Idle -= closer;
                    Assert.True(subscriber.Done, "the subscription did not end");
                    if (subscriber.Completed)
                        loaded = read(stock);
                    VelnonexRoot.DataSubscriberManager.RemoveRealTimeSubscriber(subscriber);
                });
            quote = loaded;
            return subscriber;
        }

        [Fact]
        public void ADailyChartSubscriberReceivesTheStocksWholeDailyFileInTenthsOfAYen()
        {
            Quote weekly = null;
            Quote daily;
            Subscriber s = SubscribeDaily("data-load", "1301", true, stock => {
                weekly = VelnonexRoot.DateBasedQuoteProvider.GetActive(stock, Quote.QuoteUnit.Weekly, SplitReflection.None);
                return VelnonexRoot.DateBasedQuoteProvider.GetActive(stock, Quote.QuoteUnit.Daily, SplitReflection.None);
            }, out daily, new List<string>());

            Assert.True(s.Completed, s.Failure);
            Assert.Equal(Days.Length, daily.Count);
            AssertCandle(daily.CandleAt(0), 20240129, 10000, 10500, 9900, 10200, 100);
            AssertCandle(daily.LastCandle, 20240206, 10950, 11300, 10600, 10650, 700);
            Assert.Equal(2, weekly.Count);
        }

        [Fact]
        public void AStockWithoutADailyFileEndsItsSubscriptionAsAFailure()
        {
            Quote daily;
            List<string> errors = new List<string>();
            Subscriber s = SubscribeDaily("data-missing", "9999", false, stock => null, out daily, errors);

            Assert.False(s.Completed);
            Assert.Contains("9999", s.Failure);
            Assert.NotEmpty(errors); // the program's error box was shown to the user
        }
    }
}
