/*
 * Base chart document for minute-based candles of a given scale in minutes. Completed candles come
 * from _priceRecord. Indices past it are built from the minutely quote plus the in-progress last
 * minute candle. The SectionInfo getter recomputes the section layout, with trading sessions,
 * spaces and a forward area, on every read. Minute indices map to data indices by dividing by
 * _scale, and indicator evaluation sees the minutely quote cut off at each candle.
 */
using System;

using Velnonex.Values;
using Velnonex.Data;

namespace Velnonex.Chart
{
	/// <summary>
	/// 分足や時間足に基づくチャート文書の基本クラス。
	/// </summary>
	public abstract class IntraDayTradeBasedChartDocument : ChartDocumentBase
	{
		protected IntraDayTrade _intraDayTrade;
		protected RealtimeIta _realtimeIta;
		protected int _scale;
		protected ConcreteQuote _priceRecord;
		protected ChartSectionInfo _sectionInfo;
		/// <summary>
		/// Scratch time shared by IsTimeDelimiterRequired and GetTimeLabel, which overwrite it on
		/// each call.
		/// </summary>
		private BTime _tempTime;

		public IntraDayTradeBasedChartDocument(int scale)
		{
			_scale = scale;
			_tempTime = new BTime(0);
			_sectionInfo = ChartSectionInfo.Empty;
		}

		public override Quote SourceQuote
		{
			get { return _priceRecord; }
		}

		public override Quote IndicatorEvalQuote
		{
			get { return _intraDayTrade.Minutely; }
		}

		public override int LastClosePrice
		{
			get
			{
				if (_intraDayTrade == null) {
					return 0;
				}
				RealtimeInfoString<int> last_close = _intraDayTrade.CurrentPriceInfo.LastClose;
				// Falls back to 10000 when the last close is empty; with no trade the price is 0.
				return last_close.IsEmpty ? 10000 : last_close.Value;
			}
		}

		public IntraDayTrade IntraDayTrade
		{
			get { return _intraDayTrade; }
		}

		public RealtimeIta RealtimeIta
		{
			get { return _realtimeIta; }
		}

		public int Scale
		{
			get { return _scale; }
		}

		public override ChartSectionInfo SectionInfo
		{
			get
			{
				if (_intraDayTrade != null && _stock != null) {
					AdjustSectionInfo();
				}
				return _sectionInfo;
			}
		}

		public override QuoteDateMap QuoteDateMap
		{
			get { return _priceRecord.DateMap; }
		}

		/// <summary>
		/// Tests the time just after the previous candle, its raw time plus _scale minutes. The
		/// divider is the label interval in minutes per scale, e.g. 5 → 60.
		/// </summary>
		public override bool IsTimeDelimiterRequired(int index, out string str)
		{
			str = null;
			if (index == 0) return false;

			_tempTime.LetIntWithTearingOffDate(GetCandleAtOrNull(index - 1).RawTime + _scale * 60);

			int scale_divider;
			switch (_scale)
			{
				case 1:	scale_divider = 10;		break;
				case 3:	scale_divider = 30;		break;
				case 5:	scale_divider = 60;		break;
				case 10:	scale_divider = 120;	break;
				case 30:	scale_divider = 360;	break;
				case 60:	scale_divider = 720;	break;
				default:	scale_divider = 1440;	break;
			}

			if (_stock.Profile.IsCurrency) {
				// Currency labels fall on multiples of the divider in seconds; scale 1 labels
				// every 600. At 24:00 the label shows the next day's date instead of a time.
				if (_tempTime.AsInt() % (scale_divider * 60) == 0) {
					if (_tempTime.Hour == 24 && _tempTime.Minute == 0) {
						int date_index = GetCandleAtOrNull(index - 1).DateIndex;
						BDate date = _priceRecord.DateMap.DateAt(date_index);
						date = date.AddDays(1);
						str = string.Format("{0}月{1}日 00:00",
						    date.Month, date.Day);
					} else {
						str = GetTimeLabel(_tempTime.AsInt());
					}
					return true;
				} else {
					return false;
				}
			} else {
				if (_tempTime.Minute % scale_divider == 0
				    || _tempTime.AsInt() == MarketUtil.GetGobaOpenTime(StockExchange.T).AsInt()
				    || _tempTime.AsInt() == MarketUtil.GetEveningOpenTime(StockExchange.O).AsInt())
				{
					str = GetTimeLabel(_tempTime.AsInt());
					return true;
				} else if (_tempTime.AsInt() >= MarketUtil.GetGobaCloseTime(StockExchange.O).AsInt()) {
					str = GetTimeLabel(MarketUtil.GetGobaCloseTime(StockExchange.O).AsInt());
					return true;
				} else {
					return false;
				}
			}

		}

		public override string GetTimeLabel(int raw_time)
		{
			if (!_stock.Profile.IsCurrency) {
				// 夜Ｔで午後の時刻で参照しているときに境界線（やカーソル）がずれないよう、これたら修正時刻。

				if ((MarketUtil.GetEveningOpenTime(StockExchange.O).AsInt() <= raw_time)
				    && (raw_time <= MarketUtil.GetEveningCloseTime(StockExchange.O).AsInt()))
				{
					// 夜Ｔで、raw_timeが売値段（15:15~06:00)の場合は 12時間(12*60*60= 43200秒)たして比較
					raw_time += 43200;
				}
			}

			_tempTime.LetIntWithTearingOffDate(raw_time);
			return BTime.FormatHHMM(_tempTime);
		}

		public override Candle GetCandleAt(CHARTPOSITION position)
		{
			int index = position.ToDataIndexSoft();
			return (index != -1) ? GetCandleAtOrNull(index) : null;
		}

		/// <summary>
		/// Past _priceRecord, merges the _scale minutely candles of this slot. remainder aligns
		/// slots to the first candle's offset: scale 5 and a first Time of 120 seconds into its
		/// bucket gives 2, so data index 4 reads minutes 18..22. The last minute candle is merged
		/// whenever available. RawTime is then floored to the scale boundary, so at least one
		/// candle must be found.
		/// </summary>
		private Candle GetCandleAtOrNull(int data_index)
		{
			if (data_index < _priceRecord.Count) {
				return _priceRecord.CandleAt(data_index);
			}
			Quote q = _intraDayTrade.Minutely;
			int remainder = (q.Count == 0) ? 0 : ((q.CandleAt(0).Time % (_scale * 60)) / 60);
			Candle c = null;
			int i = data_index * _scale - remainder;
			for (int x = i; x < i + _scale; x++) {
				Candle candle = q.CandleAtOrNull(x);
				if (candle != null) {
					c = Candle.Update(c, candle);
				}
			}
			if (_intraDayTrade.IsLastMinuteCandleAvailable) {
				c = Candle.Update(c, _intraDayTrade.LastMinuteCandle);
			}
			c.RawTime = c.RawTime - (c.Time % (_scale * 60));
			return c;
		}

		/// <summary>
		/// The in-progress minute maps to the last position. Other times need an exact minutely
		/// match: minute index 12 at scale 5 gives data index 2.
		/// </summary>
		public override bool GetChartPositionAt(int raw_time, out CHARTPOSITION pos)
		{
			if (_intraDayTrade.IsLastMinuteCandleAvailable && _intraDayTrade.LastMinuteCandle.RawTime == raw_time) {
				pos = _sectionInfo.LastPosition;
				return true;
			}

			Quote q = _intraDayTrade.Minutely;
			int i = q.FindExactly(raw_time);
			if (i == -1) {
				pos = CHARTPOSITION.Empty(_sectionInfo);
				return false;
			} else {
				pos = _sectionInfo.GetChartPositionByData(i / _scale);
				return true;
			}
		}

		public override int GetDateOrTimeAt(CHARTPOSITION position)
		{
			int idx = position.ToDataIndexSoft();
			if (idx != -1) {
				return GetCandleAt(position).RawTime;
			}
			else {
				// The first cell of a space section reports the time just after the last candle of
				// the section before it.
				if (position.SectionType == ChartSectionType.Space && position.PositionInSection == 0) {
					ChartSectionInfo.Tag data_tag = _sectionInfo.GetTagAt(position.SectionIndex - 1);
					Candle prev_candle =  _priceRecord.CandleAt(data_tag.dataIndex + data_tag.length - 1);
					return prev_candle.RawTime + _scale * 60;
			}
			return -1;
			}
		}

		public override int GetNextDateOrTimeAt(CHARTPOSITION position)
		{
			int idx = position.ToDataIndexSoft();
			return (idx != -1) ? GetCandleAt(position).RawTime + _scale * 60 : -1;
		}

		/// <summary>
		/// Returns false for the in-progress slot. Otherwise the context quote holds minutely
		/// candles up to this candle. At scale 1 that is the first data_index+1 candles. Otherwise
		/// it runs from index 0 through _scale minutes after the bucket start, capped at Count: a
		/// start found at 10 with scale 5 gives 15.
		/// </summary>
		protected override bool AdjustEvalContext(EvalContext context, int data_index)
		{
			if (IncludesLastMinute(data_index)) { return false; }

			ConcreteQuote minutely = _intraDayTrade.Minutely;
			Candle candle = GetCandleAtOrNull(data_index);

			if (_scale == 1) {
				_contextQuote.Set(minutely, 0, (data_index + 1));
			}
			else {
				int raw_time = candle.RawTime;
				int last_idx = minutely.FindExactly(raw_time);	// restore full minutely index
				if (last_idx < 0) {
					_contextQuote.Set(minutely, 0, 1);
				} else {
					_contextQuote.Set(minutely, 0, System.Math.Min(last_idx + _scale, minutely.Count));
				}
			}

			context.CurrentTime = (candle == null) ? null : BTime.LetRaw(context.CurrentTime, candle.RawTime);
			context.ContextValue = _contextQuote;
			context.CurrentStock.Stock = _stock;
			context.AskBidMode = VelnonexRoot.FixedPreferences.Chart.AskBidPriceMode;

			return true;
		}

		public override void ResetSectionInfo()
		{
			_sectionInfo = ChartSectionInfo.Empty;
		}

		private bool IncludesLastMinute(int data_index)
		{
			return (_intraDayTrade.IsLastMinuteCandleAvailable && data_index == _priceRecord.Count);
		}

		/// <summary>
		/// Clears cache entries for the last record index and the in-progress index after it.
		/// </summary>
		public void ClearLastIndicatorValueCache()
		{
			// ウインドウサイズ変更時に、表示データ数分キャッシュを消してやる必要があるような気もするが、
			// そのままにしておく。
			if (_priceRecord.Count > 0) {
				_indicatorValueCache.ClearByDataIndex(_priceRecord.Count - 1);
				_indicatorValueCache.ClearByDataIndex(_priceRecord.Count);
			}
		}

		private void AdjustSectionInfo()
		{
			// Currency charts use one data section: record count, plus one for the in-progress
			// minute.
			if (_stock.Profile.IsCurrency) {
				int length = _priceRecord.Count;
				if (_intraDayTrade.IsLastMinuteCandleAvailable) {
					length++;
				}
				if (!_sectionInfo.IsEmpty) {
					_sectionInfo.UpdateLength(0, length);
				} else {
					if (length > 0) {
						_sectionInfo = new ChartSectionInfo(ChartSectionType.Data, length);
					} else {
						_sectionInfo = ChartSectionInfo.Empty;
					}
				}
			} else {
				int actual, length;
				int actual_count = _intraDayTrade.Minutely.Count;
				if (_intraDayTrade.IsLastMinuteCandleAvailable) {
					actual_count ++;
				}
				if (actual_count > 0) {
					// Ceiling of minutes over scale: 12 minutes at scale 5 gives 3.
					actual = (actual_count - 1) / _scale + 1;
				} else {
					actual = 0;
				}
				MarketOpenTimeRange range = MarketOpenTimeRange.GetFor(_stock);
				int index;
				// Gives the session index and the minutes elapsed in it. index++ turns the index
				// into a count of sessions.
				range.IndexToSection(actual_count, out index, out length);

				// 1分足の長さ index 本が、数本の「〜本足」に変換されるので、セクションの長さを nindex 本に変換する。
				index ++;
				length = (length == 0) ? 0 : ((length - 1) / _scale + 1);

				// Rebuilds only when the session count changes. Earlier sessions get their full
				// lengths, separated by five-cell spaces, and a forward area is appended for
				// indicator future length. Otherwise only the last data section's length is
				// updated.
				if (_sectionInfo.IsEmpty || _sectionInfo.DataSectionCount != index) {
					int margin = 5;
					if (index == 3) {
						_sectionInfo = new ChartSectionInfo(
							new ChartSectionType[] { ChartSectionType.Data, ChartSectionType.Space, ChartSectionType.Data,
							                       ChartSectionType.Space, ChartSectionType.Data },
							new int[] { range.LengthAsMin(0) / _scale, margin, range.LengthAsMin(1) / _scale, margin, length });
					} else if (index == 2) {
						_sectionInfo = new ChartSectionInfo(
							new ChartSectionType[] { ChartSectionType.Data, ChartSectionType.Space, ChartSectionType.Data },
							new int[] { range.LengthAsMin(0) / _scale, margin, length });
					} else {
						if (length > 0) {
							_sectionInfo = new ChartSectionInfo(ChartSectionType.Data, length);
						} else {
							_sectionInfo = ChartSectionInfo.Empty;
						}
					}
					int forward = _indicators.FutureLength;
					if (forward > 0) {
						_sectionInfo.AppendLast(ChartSectionType.Forward, forward);
					}
				} else {
					if (actual > 0) {
						_sectionInfo.UpdateLength(_sectionInfo.LastData.index, length);
					} else {
						_sectionInfo = ChartSectionInfo.Empty;
					}
				}
			}
		}
	}
}
