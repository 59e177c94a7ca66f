using Velnonex.Data;
using Velnonex.Values;
using Xunit;

namespace Velnonex.Tests
{
    // the daily quote set a chart reads: weekly and monthly derived from the daily, splits applied on request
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
    }
}
