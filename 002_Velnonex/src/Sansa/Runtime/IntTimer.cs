namespace Sansa.Runtime {
	/// <summary>
	/// Integer value moving linearly from one value to another over a number of ticks.
	/// </summary>
	public class IntTimer : ChildTimer {
		private int _from;
		private int _to;

		public IntTimer(IPlatformBridge platform, ITimerDownstream downstream) : base(platform, downstream) {
		}

		public void reset(int from, int to, int duration) {
			reset(0, 1, from, to, duration, false);
		}
		/// <summary>
		/// Counts from `from` up by one per tick for duration ticks.
		/// </summary>
		public void reset(int from, int duration) {
			reset(0, 1, from, from + duration, duration, false);
		}
		/// <summary>
		/// delay: ticks before the value starts to move; step: ticks counted per root tick; loop:
		/// start over at the end instead of ending.
		/// </summary>
		public void reset(int delay, int step, int from, int to, int duration, bool loop) {
			_from = from;
			_to = to;
			Reset(delay, step, duration, loop);
		}

		public int value() {
			if (_duration <= 0) return _to;
			return _from + (int)((long)(_to - _from) * Elapsed / _duration);
		}
		public int FinalValue {
			get { return _to; }
		}
	}
}
