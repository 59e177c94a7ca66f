namespace Sansa.Runtime {
	/// <summary>
	/// Double value moving linearly from one value to another over a number of ticks.
	/// </summary>
	public class DoubleTimer : ChildTimer {
		private double _from;
		private double _to;

		public DoubleTimer(IPlatformBridge platform, ITimerDownstream downstream) : base(platform, downstream) {
		}

		public void reset(double from, double to, int duration) {
			reset(0, 1, from, to, duration, false);
		}
		/// <summary>
		/// delay: ticks before the value starts to move; step: ticks counted per root tick; loop:
		/// start over at the end instead of ending.
		/// </summary>
		public void reset(int delay, int step, double from, double to, int duration, bool loop) {
			_from = from;
			_to = to;
			Reset(delay, step, duration, loop);
		}

		public double value() {
			if (_duration <= 0) return _to;
			return _from + (_to - _from) * Elapsed / _duration;
		}
		public double FinalValue {
			get { return _to; }
		}
	}
}
