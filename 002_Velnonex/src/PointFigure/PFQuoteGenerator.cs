/*
 * Converts a quote into point-and-figure columns, each stored as a Candle whose Open and Close are
 * box boundaries on a pitch grid. The current column extends while closes keep moving its way. A
 * new column starts once a close reverses by REVERSE_PT pitches or more from the column's close.
 * The caller supplies the starting direction.
 */
using System;

using Velnonex.Data;
using Velnonex.Values;
namespace Velnonex.PointFigure {
	public static class PFQuoteGenerator {
		const int REVERSE_PT = 3;
		public static ConcreteQuote GeneratePointAndFigure(Quote src, int pitch, bool initial_yosen) {
			ConcreteQuote dest = new ConcreteQuote(src.Unit);
			if(src.Count == 0) return dest;

			bool state_yosen = initial_yosen; //numtoriと話が逆になるので注意
			int srcaddindex = 0;

			Candle srctemp = src.CandleAt(srcaddindex++);
			Candle cur_pfcandle = CreatePFCandle(dest, srctemp, pitch, state_yosen);
			dest.Add(cur_pfcandle);

			while( srcaddindex < src.Count) {
				srctemp = src.CandleAt(srcaddindex++);
				if(state_yosen) {
					if(cur_pfcandle.Close < srctemp.Close) {
						cur_pfcandle.Close = AdjustPFUpper(srctemp.Close, pitch);
						cur_pfcandle.Volume += srctemp.Volume;
						}
					else if(cur_pfcandle.Close - pitch*REVERSE_PT >= srctemp.Close) {
						state_yosen = false;
						int prev_close = cur_pfcandle.Close;
						cur_pfcandle = CreatePFCandle(dest, srctemp, pitch, false);
						cur_pfcandle.Open = prev_close - pitch;
						dest.Add(cur_pfcandle);
						}
					}
				else  {
					if(cur_pfcandle.Close > srctemp.Close) {
						cur_pfcandle.Close = AdjustPFLower(srctemp.Close, pitch);
						cur_pfcandle.Volume += srctemp.Volume;
						}
					else if(cur_pfcandle.Close + pitch*REVERSE_PT <= srctemp.Close) {
						state_yosen = true;
						int prev_close = cur_pfcandle.Close;
						cur_pfcandle = CreatePFCandle(dest, srctemp, pitch, true);
						cur_pfcandle.Open = prev_close + pitch;
						dest.Add(cur_pfcandle);
						}
					}
				}
			return dest;
			}

		/// <summary>
		/// The new column takes its volume and time from the source candle that starts it. Open and
		/// Close are the bounds of the box holding that close, ordered by direction.
		/// </summary>
		static Candle CreatePFCandle(Quote q, Candle t, int pitch, bool yosen) {
			Candle newcandle = new Candle();
			newcandle.Volume = t.Volume;
			newcandle.RawTime = t.RawTime;
			if(yosen) {
				newcandle.Open = AdjustPFLower(t.Close, pitch);
				newcandle.Close = AdjustPFUpper(t.Close, pitch);
				}
			else {
				newcandle.Open = AdjustPFUpper(t.Close, pitch);
				newcandle.Close = AdjustPFLower(t.Close, pitch);
				}
			return newcandle;		
			}

		/// <summary>
		/// Rounds up to a pitch multiple: 123 becomes 130 with pitch 10, and 120 stays 120.
		/// </summary>
		static int AdjustPFUpper(int value, int pitch) {
			int rem =  value % pitch;
			if(rem == 0) return value;
			return value - rem + pitch;
			}

		/// <summary>
		/// Returns the bottom of the box, one above the lower multiple: 123 becomes 121, and 120
		/// becomes 111, because 120 belongs to the box that spans 111..120.
		/// </summary>
		static int AdjustPFLower(int value, int pitch) {
			int rem = value % pitch;
			if(rem == 0)  return value - pitch + 1;
			return value - rem + 1;
			}
		}
	}
