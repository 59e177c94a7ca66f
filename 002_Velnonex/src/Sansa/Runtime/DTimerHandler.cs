namespace Sansa.Runtime {
	/// <summary>
	/// ITimerDownstream made of delegates; any of them may be null.
	/// </summary>
	public class DTimerHandler : ITimerDownstream {
		public delegate void D();

		private D _onInitialize;
		private D _onTick;
		private D _onEnd;

		public DTimerHandler(D onInitialize, D onTick) {
			_onInitialize = onInitialize;
			_onTick = onTick;
		}
		public DTimerHandler SetEnd(D onEnd) {
			_onEnd = onEnd;
			return this;
		}

		public void oninitialize() {
			if (_onInitialize != null) _onInitialize();
		}
		public void onstart() {
		}
		public void onend() {
			if (_onEnd != null) _onEnd();
		}
		public void ontick() {
			if (_onTick != null) _onTick();
		}
	}
}
