/*
 * Paints heikin-ashi style candles for at most the last 1000 bars of the chart data. Each bar's
 * body spans the three-candle average high to the three-candle average low. The bar's color is
 * decided by comparing the raw close with the highest and lowest of three consecutive averaged
 * values. A lazily filled list of ValueTag entries caches each bar's color decision and is indexed
 * relative to _offsetOfData. SetChartDataSource must run before Draw, because it creates that list
 * and the offset.
 */
namespace Velnonex.Chart {
	using System;
	using System.Drawing;
	using System.Collections.Generic;
	using Poderosa.Util.Drawing;
	using Velnonex.Drawing;
	using Velnonex.Values;

	internal class HeikinAshi : ICustomCandlePaint, IDisposable {
		/// <summary>
		/// Holds the cached color decision for one bar. dataFixed tells whether any decision has
		/// been reached yet, and yosen picks the red drawing over the blue one.
		/// </summary>
		private class ValueTag {
			public bool dataFixed;
			public bool yosen;
		}

		private IChartDataSource _chartDataSource;
		private CandleDrawing _yosen, _insen;
		/// <summary>
		/// The data index of the first cached bar. Bars below it are not drawn by this painter.
		/// </summary>
		private int _offsetOfData;
		private List<ValueTag> _data;

		public HeikinAshi() {
			_yosen = new CandleDrawing();
			_insen = new CandleDrawing();
		}

		public void ReloadPreference() {
			Color back = VelnonexRoot.FixedPreferences.Chart.DefaultBackColor;
			ChartDrawingSettings cds = VelnonexRoot.FixedPreferences.Chart.ChartDrawingSettings;
			// Up bars are red and down bars blue. Both are filled with the chart background color
			// and use the configured candle width.
			_yosen.Reset(Color.Red, back, Color.Empty, cds.candleWidth.V);
			_insen.Reset(Color.Blue, back, Color.Empty, cds.candleWidth.V);
		}

		public bool Draw(System.Drawing.Graphics g, int lx, ChartDrawing chartDrawing, Velnonex.Values.Candle values) {
			int dataIndex = values.Index;
			if (dataIndex < _offsetOfData)
				return false;
			int target = dataIndex - _offsetOfData;
			// Pads the cache with nulls, where null means that bar's color has not been computed.
			AssureSize(target+1);
			ValueTag e = _data[target];
			if (e == null) {
				FillData(chartDrawing, target);
				e = _data[target];
			}
			// Until a close has broken above or below the averaged range, no color is known and
			// the bar is not drawn.
			if (!e.dataFixed)
				return false;

			Velnonex.Forms.LinearTranslator trans = chartDrawing.ChartScaleInfo.PriceTranslator;
			ChartDocumentBase chart = chartDrawing.ChartDataSource as ChartDocumentBase;
			chart.SourceQuote.CandleAt(dataIndex-1);
			chart.SourceQuote.CandleAt(dataIndex-2);

			// Zero signals that one of the three candles needed for the average is missing.
			double vh = GetHeikinAshiValue(chart.SourceQuote, dataIndex, Candle.HighDelegate._delegate);
			double vl = GetHeikinAshiValue(chart.SourceQuote, dataIndex, Candle.LowDelegate._delegate);
			if (vh == 0 || vl == 0)
				return false;
			double ph = trans.Translate(vh);
			double pl = trans.Translate(vl);

			// The same top and bottom are passed for both the body and the wick, so the candle is
			// drawn as one block from the averaged high to the averaged low.
			if (e.yosen)
				_yosen.DrawYosen(g, lx, (int)ph, (int)pl, (int)ph, (int)pl);
			else
				_insen.DrawInsen(g, lx, (int)ph, (int)pl, (int)ph, (int)pl);
			return true;
			
		}

		
		public void SetChartDataSource(IChartDataSource ds) {
			_chartDataSource = ds;
			int len = _chartDataSource.SectionInfo.GetDataLength();
			// For example, 2500 bars give a cache of 1000 and an offset of 1500, while 300 bars
			// give 300 and an offset of 0.
			int size = Math.Min(1000, len);
			_data = new List<ValueTag>(size);
			_offsetOfData = Math.Max( 0, len - size );
			ReloadPreference();
		}

		public void Dispose() {
			_yosen.Dispose();
			_insen.Dispose();
		}
		
		/// <summary>
		/// Walks back to the nearest computed entry and carries its state forward to target,
		/// recomputing entries from there on. If no entry has been computed, it starts at 0 with no
		/// color decided.
		/// </summary>
		private void FillData(ChartDrawing chartDrawing, int target) {
			int start = target;
			while(start >= 0 && _data[start]==null)
				start--;

			bool dataFixed;
			bool yosen;
			if (start == -1) {
				start = 0;
				dataFixed = false;
				yosen = false;
			}
			else {
				ValueTag e = _data[start];
				dataFixed = e.dataFixed;
				yosen = e.yosen;
			}

			ChartDocumentBase chart = chartDrawing.ChartDataSource as ChartDocumentBase;
			Quote quote = chart.SourceQuote;

			for (int i = start; i <= target; i++) {
				double closePrice = quote.CandleAt(i + _offsetOfData).Close;
				double smaxp = HeikinCandleAccum(quote, i + _offsetOfData, Candle.HighDelegate._delegate, (double a, double b) => {
					return Math.Max(a, b);
				});
				double sminp = HeikinCandleAccum(quote, i + _offsetOfData, Candle.LowDelegate._delegate, (double a, double b) => {
					return Math.Min(a, b);
				});
				// When the close falls between the two limits, the previous bar's state is kept.
				// For example, with limits 98 and 105, a close of 101 keeps the previous color,
				// while a close of 106 turns the bar red.
				if (smaxp == 0 || sminp == 0) {
					dataFixed = false;
				}
				else if (closePrice >= smaxp) {
					dataFixed = true;
					yosen = true;
				}
				else if (closePrice <= sminp) {
					dataFixed = true;
					yosen = false;
				}
				ValueTag tag = new ValueTag();
				tag.dataFixed = dataFixed;
				tag.yosen = yosen;
				_data[i] = tag;
			}
		}

		private delegate double AccumDelegate(double a, double b);

		/// <summary>
		/// Combines the averaged values at dataIndex-2, dataIndex-1 and dataIndex, which together
		/// depend on raw candles dataIndex-4 through dataIndex. It returns 0 if any of the three
		/// averages is 0.
		/// </summary>
		private double HeikinCandleAccum(Quote q, int dataIndex, Candle.ElementDelegate dg, AccumDelegate acc) {
			double price1 = GetHeikinAshiValue(q, dataIndex -2, dg);
			double price2 = GetHeikinAshiValue(q, dataIndex - 1, dg);
			double price3 = GetHeikinAshiValue(q, dataIndex, dg);
			if (price1 == 0 || price2 == 0 || price3 == 0)
				return 0;
			return acc(acc(price1, price2), price3);
		}

		
		/// <summary>
		/// A plain mean of one candle element over three consecutive candles. For example, highs of
		/// 100, 103 and 106 give 103. If any candle is missing, the result is 0.
		/// </summary>
		private double GetHeikinAshiValue(Quote q, int dataIndex, Candle.ElementDelegate dg) {
			Candle c1 = q.CandleAtOrNull(dataIndex - 2);
			Candle c2 = q.CandleAtOrNull(dataIndex - 1);
			Candle c3 = q.CandleAtOrNull(dataIndex);
			if (c1 == null || c2 == null || c3 == null){
				return 0;
			}

			return (dg(c1) + dg(c2) + dg(c3)) / 3;
		}

		private void AssureSize(int size) {
			while (_data.Count < size)
				_data.Add(null);
		}
	}
}
