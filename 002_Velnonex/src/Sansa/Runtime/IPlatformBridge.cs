using System;

namespace Sansa.Runtime {
	/// <summary>
	/// Host services the timers run on.
	/// </summary>
	public interface IPlatformBridge {
		RootTimer getRootTimer();
		object getAdapter(Type klass);
		void invalidate(int x, int y, int width, int height);
	}
}
