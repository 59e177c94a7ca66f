namespace Sansa.Runtime {
	/// <summary>
	/// Callbacks of a timer. oninitialize is where the timer is reset; onend comes when a
	/// non-looping run reaches its end (not on Abort).
	/// </summary>
	public interface ITimerDownstream {
		void oninitialize();
		void onstart();
		void onend();
		void ontick();
	}
}
