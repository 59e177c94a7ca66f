/*
 * Holds one 32-byte daily record whose first four bytes are the date, plus helpers that turn price
 * and volume text into ints.
 */
using System;
using Poderosa.Boot;

namespace Velnonex.Personal {
	internal class SimpleCandle {
		public byte[] rawdata;

		public SimpleCandle() {
			rawdata = new byte[32];
		}

		unsafe public int date {
			get {
				fixed (byte* p = rawdata) {
					return *((int*)p);
				}
			}
		}

		//万が一つまらない数が文字になっていてもエラーを起こさないようにここで引数チェックをする
		//文字が入る可能性があるのは、マザーズ、ヘラクレス、サイバーエージェントフィナンシャルが配当情報、株式数付帯情報に含まれる）
		public static int AdjustPrice(string t, bool is_indices) {
			int price;
			if (Int32.TryParse(t, out price)) {
				if (is_indices) {
					price *= 100;
				}
				return price;
			}

			double d;
			if (Double.TryParse(t, out d)) {
				uint price2 = (uint)Math.Round(d * 10);
				return (int)(price2 | 0x80000000);
			}
			else {
				throw new FormatException(t + "は数値ではありません");
			}
		}

		/// <summary>
		/// Index volumes are divided by 1000. Text too large for int is parsed as long, divided if
		/// it is an index, then cast to int.
		/// </summary>
		public static int AdjustVolume(string t, bool is_indices) {
			int iv;
			if (Int32.TryParse(t, out iv)) {
				if (is_indices) {
					iv = iv / 1000;
				}
				return iv;
			}

			long lv;
			if (Int64.TryParse(t, out lv)) {
				if (is_indices) {
					lv = lv / 1000;
				}
				return (int)lv;
			}
			else {
				throw new FormatException(t + "は数値ではありません");
			}
		}

	}
}
