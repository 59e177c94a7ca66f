/*
 * Gives the Sansa runtime a root timer. AssureStart starts the timer and does nothing if it is
 * already started. Stop calls stop on the timer only while it is running.
 */
using System;
using Sansa.Runtime;

namespace Velnonex.Environment {
	public class SansaPlatform : IPlatformBridge {
		private RootTimer _rootTimer;
		private bool _started;

		public SansaPlatform() {
			_rootTimer = new RootTimer(30); //30ms
		}
		public object getAdapter(Type klass) {
			if(klass==typeof(IPlatformBridge))
				return this;
			else
				return null;
		}

		public RootTimer getRootTimer() {
			return _rootTimer;
		}
		
		public void invalidate(int x, int y, int width, int height) {
		}

		public void AssureStart() { 
			if(_started)
				return;
			_rootTimer.start();
			_started = true;
		}
		public void Stop() {
			if(_started)
				_rootTimer.stop();
			_started = false;
		}
	}
}
