/*
 * Keeps board snapshots in arrival order and trims the oldest by a time window; enumeration yields
 * the oldest first.
 */
namespace Velnonex.Data {
	public class ItaHistory : System.Collections.Generic.IEnumerable<ItaSnapshot> {
		System.Collections.Generic.LinkedList<ItaSnapshot> _data;

		public ItaHistory() {
			_data=new System.Collections.Generic.LinkedList<ItaSnapshot>();
			_maximumDuration=300;
		}

		int _maximumDuration;

		public int MaximumDuration {
			get {
				return _maximumDuration;
			}
			set {
				_maximumDuration=value;
			}
		}

		public void Append(ItaSnapshot t) {
			_data.AddLast(t);
		}

		public void Adjust() {
			if(_data.Count<=1) {
				return;
			}
			// Removes from the front every snapshot older than the newest minus MaximumDuration,
			// which defaults to 300 in BTime.AsInt units. Example: with the newest at 1000,
			// snapshots before 700 are dropped. Zero or one entry is left untouched.
			int lasttime=_data.Last.Value.Time.AsInt()-_maximumDuration;
			while(_data.Count>0) {
				if(_data.First.Value.Time.AsInt()<lasttime) {
					_data.RemoveFirst();
				} else {
					break;
				}
			}
		}

		#region IEnumerable<ItaSnapshot> メンバ

		System.Collections.Generic.IEnumerator<ItaSnapshot> System.Collections.Generic.IEnumerable<Velnonex.Data.ItaSnapshot>.GetEnumerator() {
			return _data.GetEnumerator();
		}

		#endregion

		#region IEnumerable メンバ

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return _data.GetEnumerator();
		}

		#endregion
	}



	
}
