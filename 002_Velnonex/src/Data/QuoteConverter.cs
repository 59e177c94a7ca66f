/*
 * Converts quotes between units: daily candles into weekly or monthly ones, and finer candles into
 * fixed-size groups. It also scales prices and volumes for stock splits, either on Quote objects
 * or in place on raw 32-byte records in a byte array. Dates are integers in year-month-day digit
 * form, as the arithmetic in ToFirstDayOfMonth shows. Weekly boundaries come from WeeklyDateMap.
 */
using System;
using System.Collections.Generic;
using Velnonex.Values;
using Poderosa.Util;
using Poderosa;
using System.Windows.Forms;

namespace Velnonex.Data {
	static class QuoteConverter {
		/// <summary>
		/// Daily candles must be ascending and non-empty. Each output candle takes its open from
		/// the week's first day, the highest high, the lowest low, the last close and the summed
		/// volume; a currency's candle takes the last day's spread and the summed swaps instead.
		/// </summary>
		public static ConcreteQuote DailyToWeekly(AbstractStockProfile prof, Quote daily) {
			bool isfx = prof.IsCurrency;
			FXCandle temp = isfx ? new FXCandle() : null;
			FXCandle spreadfx = isfx ? new FXCandle() : null;

			// count covers every calendar week from the first to the last daily candle, so weeks
			// without trading still get a candle.
			WeeklyDateIndex firstindex = WeeklyDateMap.FindByDate(daily.CandleAt(0).RawTime);
			WeeklyDateIndex lastindex = WeeklyDateMap.FindByDate(daily.LastCandle.RawTime);
			int count = lastindex.Index - firstindex.Index + 1;

			List<Candle> dest = new List<Candle>(count);

			int records = 0;
			for(int i = firstindex.Index; i <= lastindex.Index; i++) {
				int first_date = WeeklyDateMap.GetAt(i).FirstDate;
				// A week runs from its first date up to, but not including, the next week's first
				// date. The map therefore has to reach one week past the last candle.
				int last_date = WeeklyDateMap.GetAt(i + 1).FirstDate;
				
				Candle src = daily.CandleAt(records);
				if(src.RawTime < first_date || last_date <= src.RawTime) { //この週ののローソクがない
					// An empty week repeats the previous week's close with zero volume. records
					// has not moved, so the same daily candle is tested against the next week.
					if(dest.Count == 0) {
						dest.Add(new Candle(null, -1, first_date, 0, 0, 0, 0, 0, CandleFlags.None));
					}
					else {
						int close = dest[dest.Count - 1].Close;
						dest.Add(new Candle(null, -1, first_date, close, close, close, close, 0, CandleFlags.None));
					}
				}
				else {
					Candle weekly = new Candle(src);
					if(isfx) {
						temp.Let(weekly);
						spreadfx.Let(src);
					}
					records++;
					src = daily.CandleAtOrNull(records);
					// CandleAtOrNull returns null past the end, which stops the loop on the last
					// day.
					while(src!=null && src.RawTime < last_date) {
						weekly.High = Math.Max(weekly.High, src.High);
						weekly.Low = Math.Min(weekly.Low, src.Low);
						weekly.Close = src.Close;
						weekly.Volume += src.Volume;
						if(isfx) {
							spreadfx.Let(src);
							temp.Spread = spreadfx.Spread;
							temp.LongSwap += spreadfx.LongSwap;
							temp.ShortSwap += spreadfx.ShortSwap;
						}
						
						records++;
						src = daily.CandleAtOrNull(records);
					}
					if(isfx) {
						weekly.Volume = temp.Spread;
						weekly.CreditLong = temp.LongSwap;
						weekly.CreditShort = temp.ShortSwap;
					}
					dest.Add(weekly);
				}
			}

			return new ConcreteQuote(Quote.QuoteUnit.Weekly, 1, dest);
		}

		public static ConcreteQuote DailyToMonthly(Quote daily) {
			// Both ends are moved to day 1 of their month, so the loop steps whole months from the
			// first candle's month to the last.
			BDate first = new BDate(ToFirstDayOfMonth(daily.CandleAt(0).RawTime));
			BDate last = new BDate(ToFirstDayOfMonth(daily.LastCandle.RawTime));

			int records = 0;
			BDate current = new BDate(first);
			List<Candle> dest = new List<Candle>();

			while(current.AsInt()<=last.AsInt()) {
				BDate firstdayofnextmonth = NextMonth(current);
				Candle src = daily.CandleAt(records);
				if(src.RawTime < current.AsInt() || firstdayofnextmonth.AsInt() <= src.RawTime) { //この月のローソクがない
					if(dest.Count == 0) {
						dest.Add(new Candle(null, -1, current.AsInt(), 0, 0, 0, 0, 0, CandleFlags.None));
					}
					else {
						int close = dest[dest.Count - 1].Close;
						dest.Add(new Candle(null, -1, current.AsInt(), close, close, close, close, 0, CandleFlags.None));
					}
					// Only the month advances here. The unconsumed daily candle is tested again
					// against the next month.
					current = firstdayofnextmonth;
				}
				else {
					Candle monthly = new Candle(src);
					records++;
					src = daily.CandleAtOrNull(records);
					while(src!=null && src.RawTime < firstdayofnextmonth.AsInt()) {
						monthly.High = Math.Max(monthly.High, src.High);
						monthly.Low = Math.Min(monthly.Low, src.Low);
						monthly.Close = src.Close;
						monthly.Volume += src.Volume;
						
						records++;
						src = daily.CandleAtOrNull(records);
					}
					current = firstdayofnextmonth;
					dest.Add(monthly);
				}
			}

			return new ConcreteQuote(Quote.QuoteUnit.Monthly, 1, dest);
		}
		/// <summary>
		/// Removes the day digits and sets day 1: a value ending in day digits 15 becomes the same
		/// year and month ending in 01.
		/// </summary>
		private static int ToFirstDayOfMonth(int src) {
			src -= src % 100;
			return src + 1;
		}
		/// <summary>
		/// Month 12 rolls over to month 1 of the following year. The day is always 1.
		/// </summary>
		private static BDate NextMonth(BDate src) {
			int year = src.Year;
			int month = src.Month + 1;
			if(month == 13) {
				month = 1;
				year++;
			}

			return new BDate(year, month, 1);
		}

		#region 分足 -> スケーリング -> 分リサイズ

		///<summary>足の長さ(本数がscale)を調整したものを作る。不完全な足は含まない。</summary>
		///<param name="scale">まとめる本数</param>
		public static ConcreteQuote ShrinkWithCompleteCandleOnly(Quote src, int scale) {
			return Shrink(src, true, scale);
		}
		public static ConcreteQuote ShrinkWithIncompleteCandle(Quote src, int scale) {
			return Shrink(src, false, scale);
		}

		/// <summary>
		/// The result has the source's unit, a scale multiplied by scale, and the source's date
		/// map.
		/// </summary>
		private static ConcreteQuote Shrink(Quote src, bool complete_candle_only, int scale) {
			ConcreteQuote dest = new ConcreteQuote(src.Unit, src.Scale * scale);
			dest.SetQuoteDateMap(src.DateMap);

			Candle target = null;
			// duration is the group length in Time units: scale times 60 for minute candles,
			// otherwise times 3600. Hourly at scale 4 gives 14400.
			int duration = scale * ((src.Unit == Quote.QuoteUnit.Minutely) ? 60 : 3600);

			int baseTime = src.CandleAt(0).Time - src.CandleAt(0).Time % duration + duration;
			for(int i = 0; i < src.Count; i++) {
				Candle newcandle = src.CandleAt(i);
				// A new group starts at the first candle, when a candle reaches the group's end,
				// or when its date part changes, so no group spans two dates.
				if(target == null || newcandle.Time >= baseTime || newcandle.DateIndexPart != target.DateIndexPart) {
					if(target != null) {
						dest.Add(target);
					}
					target = new Candle(newcandle);
					// Aligns the start down to a multiple of duration. A first candle at Time
					// 36000 with duration 14400 starts the group at 28800, and the next group
					// starts at 43200.
					target.RawTime = target.RawTime - target.Time % duration;
					baseTime = target.Time + duration;
				}
				else {
					target.Update(newcandle);
				}
			}
			// The last group is still open after the loop. Only the incomplete variant keeps it.
			if(!complete_candle_only) {
				if(target != null) {
					dest.Add(target);
				}
			}
			return dest;
		}

		public static ConcreteQuote InverseReflectSplit(Quote src, SplitInfo[] splits) {
			return ReflectSplitInternal(src, splits, true);
		}
		public static ConcreteQuote ReflectSplit(Quote src, SplitInfo[] splits) {
			return ReflectSplitInternal(src, splits, false);
		}
		/// <summary>
		/// Walks from the newest candle back and compounds the ratio whenever a candle is older
		/// than the current split date, so splits must be sorted by ascending Date. Splits dated
		/// after the last candle are skipped first.
		/// </summary>
		private static ConcreteQuote ReflectSplitInternal(Quote src, SplitInfo[] splits, bool inverse) {
			ConcreteQuote hourly = new ConcreteQuote(src.Unit);
			hourly.SetCapacity(src.Count);
			hourly.SetSize(src.Count);

			int splitindex = splits.Length - 1;
			int last_day = src.LastCandle.RawTime;
			while(splitindex >= 0 && splits[splitindex].Date > last_day) {
				splitindex--;
			}
			double ratio = 1;
			List<Candle> volume_buf = new List<Candle>();
			int split_date = (splitindex >= 0) ? splits[splitindex].Date : 0;
			for(int i = src.Count - 1; i >= 0; i--) {
				Candle src_candle = src.CandleAt(i);
				// Without inverse, a ratio of 2 turns a price of 1000 into 500 and a volume of 100
				// into 200. Inverse divides instead, undoing that.
				if(src_candle.RawTime < split_date) {
					if(inverse) {
						ratio /= splits[splitindex].Ratio;
					}
					else {
						ratio *= splits[splitindex].Ratio;
					}
					splitindex--;
					split_date = (splitindex >= 0) ? splits[splitindex].Date : 0;
				}
				hourly.SetDirect(i, CreateCandleWithSplit(hourly, src_candle, i, ratio));

				if(src_candle.Volume > 0) {
					// Buffered zero-volume candles are rewritten with the ratio of this older
					// traded candle. With candles 7 and 6 buffered at i 5, j 0 and 1 give indices
					// 7 and 6.
					for(int j = 0; j < volume_buf.Count; j++) {
						Candle vc = CreateCandleWithSplit(hourly, volume_buf[j], i + volume_buf.Count - j, ratio);
						hourly.SetDirect(vc.Index, vc);
					}
					volume_buf.Clear();
				}
				else {
					volume_buf.Add(src_candle);
				}
			}

			return hourly;
		}

		private static Candle CreateCandleWithSplit(Quote q, Candle src, int index, double ratio) {
			double invert_ratio = 1 / ratio;
			return new Candle(q, index, src.RawTime, Adj(src.Open, ratio), Adj(src.High, ratio), Adj(src.Low, ratio), Adj(src.Close, ratio), Adj(src.Volume, invert_ratio), CandleFlags.None) {
				CreditLong = Adj(src.CreditLong, invert_ratio),
				CreditShort = Adj(src.CreditShort, invert_ratio),
			};
		}
		private static int Adj(int src, double ratio) {
			// The cast truncates toward zero after dividing.
			return (int)(src / ratio);
		}

		/// <summary>
		/// Same backward walk as ReflectSplitInternal, but in place on raw records of 32 bytes
		/// whose first int is the date. length is the used byte count, so the last record starts 32
		/// bytes before it.
		/// </summary>
		public unsafe static void ReflectSplitInMemory(byte[] src, int length, SplitInfo[] splits, bool inverse) {
			fixed(byte* dataptr = src) {
				int splitindex = splits.Length - 1;
				int* last_addr = (int*)(dataptr + length - 32);

				int last_day = *last_addr;
				while(splitindex >= 0 && splits[splitindex].Date > last_day) {
					splitindex--;
				}
				double ratio = 1;
				List<IntPtr> volume_buf = new List<IntPtr>(); //Volumeが0の足
				List<double> volume_ratio = new List<double>();
				int split_date = (splitindex >= 0) ? splits[splitindex].Date : 0;
				// Steps back one record at a time until the record at the start of the array has
				// been handled.
				for(int* candle_addr = last_addr; dataptr <= (byte*)candle_addr; candle_addr = (int*)((byte*)candle_addr - 32)) {
					if(*candle_addr < split_date) {
						if(inverse) {
							ratio /= splits[splitindex].Ratio;
						}
						else {
							ratio *= splits[splitindex].Ratio;
						}
						splitindex--;
						split_date = (splitindex >= 0) ? splits[splitindex].Date : 0;
					}
					// Buffered zero-volume records are scaled by the ratio in force at the
					// next older record with volume.
					if(candle_addr[Candle.VolumeDelegate.OffsetByIntPtr] > 0) {
						AdjustRawCandle(candle_addr, ratio);
						for(int j = 0; j < volume_buf.Count; j++) {
							AdjustRawCandle((int*)volume_buf[j], ratio);
						}
						volume_buf.Clear();
						volume_ratio.Clear();
					}
					else {
						volume_buf.Add(new IntPtr(candle_addr));
						// Each buffered record keeps the ratio in force when it was met, for use
						// if no older traded record follows.
						volume_ratio.Add(ratio);
					}
				}
				// Records still buffered at the oldest end found no older record with volume, so
				// they get their own stored ratio.
				for(int j = 0; j < volume_buf.Count; j++) {
					AdjustRawCandle((int*)volume_buf[j], volume_ratio[j]);
				}
			}
		}

		private static unsafe void AdjustRawCandle(int* candle_addr, double ratio) {
			// A ratio of 1 leaves the record untouched and skips all seven adjustments.
			if(ratio == 1) {
				return;
			}
			AdjRaw(candle_addr + Candle.OpenDelegate.OffsetByIntPtr, ratio);
			AdjRaw(candle_addr + Candle.HighDelegate.OffsetByIntPtr, ratio);
			AdjRaw(candle_addr + Candle.LowDelegate.OffsetByIntPtr, ratio);
			AdjRaw(candle_addr + Candle.CloseDelegate.OffsetByIntPtr, ratio);

			double invert_ratio = 1 / ratio;
			AdjRaw(candle_addr + Candle.VolumeDelegate.OffsetByIntPtr, invert_ratio);
			AdjRaw(candle_addr + Candle.CreditLongDelegate.OffsetByIntPtr, invert_ratio);
			AdjRaw(candle_addr + Candle.CreditShortDelegate.OffsetByIntPtr, invert_ratio);
		}
		
		private static unsafe void AdjRaw(int* p, double ratio) {
			int val = *p;
			val = (int)(val / ratio);
			*p = val;
		}
		#endregion
	}
}
