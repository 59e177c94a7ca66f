/*
 * Describes one week of WeeklyDateMap: its position, the date it starts on, and whether it opens a
 * quarter.
 */
using Velnonex.Values;

namespace Velnonex.Data {
	public class WeeklyDateIndex {
		private int _index;
		private int _firstDate;
		private bool _startOfQuarter;

		public int FirstDate {
			get {
				return _firstDate;
			}
		}
		/// <summary>
		/// Exclusive end: the next week's first date. It reads past the table on the map's last
		/// entry.
		/// </summary>
		public int LastDate {
			get {
				return WeeklyDateMap.GetAt(_index + 1).FirstDate;
			}
		}
		public int Index {
			get {
				return _index;
			}
		}
		public bool StartOfQuarter {
			get {
				return _startOfQuarter;
			}
		}

		public WeeklyDateIndex(int index, int firstdate, bool quarter) {
			_index = index;
			_firstDate = firstdate;
			_startOfQuarter = quarter;
		}
	}
}
