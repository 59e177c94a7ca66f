/*
 * Builds, on first use, a fixed table of consecutive seven-day weeks from a fixed start date up to
 * 30 days after that first use. It then finds by binary search the week holding a given date.
 * Every public member triggers the construction when the table is still null, and the range is not
 * extended afterwards.
 */
using System.Collections.Generic;
using Velnonex.Values;

namespace Velnonex.Data {
	static class WeeklyDateMap {
		private static WeeklyDateIndex[] _data;

		private static void Construct() {
			System.DateTime dt = new System.DateTime(1987, 12, 27);
			List<WeeklyDateIndex> buf = new List<WeeklyDateIndex>(2000);
			System.DateTime end = System.DateTime.Now;
			end = end.AddDays(30);
			int index = 0;
			while(dt < end) {
				int date = BDate.DateTimeToInt(dt);
				int month = (date % 10000) / 100;
				int day = date % 100;
				// StartOfQuarter is set when the week starts within the first seven days of
				// January, April, July or October.
				buf.Add(new WeeklyDateIndex(index++, date, day <= 7 && (month == 1 || month == 4 || month == 7 || month == 10)));

				dt = dt.AddDays(7);
			}

			_data = buf.ToArray();
		}

		/// <summary>
		/// date 以下の週足の日付のうち最大のもの取得する
		/// </summary>
		public static WeeklyDateIndex FindByDate(int date) {
			if(_data == null) {
				Construct();
			}

			// Dates before the second week map to the first week, and dates from the last week on
			// map to the last one, so the search below only sees dates inside the table.
			if(date < _data[1].FirstDate) {
				return _data[0];
			}
			else if(_data[_data.Length - 1].FirstDate <= date) {
				return _data[_data.Length - 1];
			}
			return FindByDate(date, 0, _data.Length);
		}

		/// <summary>
		/// Narrows the range until mid's first date is at or below date and the next week's first
		/// date is above it. The checks before the call keep mid + 1 inside the table.
		/// </summary>
		private static WeeklyDateIndex FindByDate(int date, int start, int end) {
			int mid = (start + end) / 2;
			if(_data[mid].FirstDate > date) {
				return FindByDate(date, start, mid);
			}
			else if(_data[mid + 1].FirstDate <= date) {
				return FindByDate(date, mid + 1, end);
			}
			return _data[mid];
		}

		public static WeeklyDateIndex GetAt(int index) {
			if(_data == null) {
				Construct();
			}
			return _data[index];
		}

		public static int Length {
			get {
				if(_data == null) {
					Construct();
				}

				return _data.Length;
			}
		}
	}
}
