/*
 * Read-only pairing of a time with its ask and bid boards, as stored by ItaHistory.
 */
using Velnonex.Values;

namespace Velnonex.Data {
	public class ItaSnapshot {
		BTime _time;
		Ita _ask;
		Ita _bid;

		public ItaSnapshot(BTime time,Ita ask,Ita bid) {
			_time=time;
			_ask=ask;
			_bid=bid;
		}

		public BTime Time {
			get {
				return _time;
			}
		}

		public Ita Ask {
			get {
				return _ask;
			}
		}

		public Ita Bid {
			get {
				return _bid;
			}
		}
		 
	}
}
