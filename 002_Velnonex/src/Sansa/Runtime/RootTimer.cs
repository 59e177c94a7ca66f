using System;
using System.Collections.Generic;

namespace Sansa.Runtime {
	/// <summary>
	/// Master clock. It ticks every period milliseconds on the UI thread (a WinForms timer, so a
	/// message loop must run) and advances every active child timer by one tick.
	/// </summary>
	public class RootTimer {
		private int _period;
		private int _tick;
		private System.Windows.Forms.Timer _timer;
		private List<ChildTimer> _children = new List<ChildTimer>();

		public RootTimer(int periodMs) {
			_period = periodMs;
		}

		public void start() {
			if (_timer == null) {
				_timer = new System.Windows.Forms.Timer();
				_timer.Interval = _period;
				_timer.Tick += delegate(object sender, EventArgs e) { tick(); };
			}
			_timer.Start();
		}
		public void stop() {
			if (_timer != null) _timer.Stop();
		}

		/// <summary>
		/// Ticks since the timer was made.
		/// </summary>
		public int getTick() {
			return _tick;
		}
		/// <summary>
		/// Ticks in sec seconds, rounded, at least 1.
		/// </summary>
		public int secondToTick(double sec) {
			return Math.Max(1, (int)Math.Round(sec * 1000 / _period));
		}

		/// <summary>
		/// One period: advances the tick count and every active child.
		/// </summary>
		public void tick() {
			_tick++;
			// Children may start or stop timers from their callbacks.
			foreach (ChildTimer c in _children.ToArray())
				c.Tick();
		}

		internal void Add(ChildTimer t) {
			if (!_children.Contains(t)) _children.Add(t);
		}
		internal void Remove(ChildTimer t) {
			_children.Remove(t);
		}
	}

	/// <summary>
	/// Common part of IntTimer and DoubleTimer: counts ticks from 0 to the duration after a delay,
	/// then ends or, when looping, starts over.
	/// </summary>
	public abstract class ChildTimer {
		private IPlatformBridge _platform;
		private ITimerDownstream _downstream;
		private bool _active;
		private bool _loop;
		private int _delay;
		private int _step;
		private int _elapsed;
		protected int _duration;

		protected ChildTimer(IPlatformBridge platform, ITimerDownstream downstream) {
			_platform = platform;
			_downstream = downstream;
		}

		/// <summary>
		/// Calls oninitialize (which resets the timer), then starts it.
		/// </summary>
		public void Initialize() {
			_downstream.oninitialize();
			_active = true;
			_platform.getRootTimer().Add(this);
			_downstream.onstart();
		}
		/// <summary>
		/// Stops the timer without onend. Does nothing when it is not running.
		/// </summary>
		public void Abort() {
			_active = false;
			_platform.getRootTimer().Remove(this);
		}
		public bool IsActive() {
			return _active;
		}

		protected void Reset(int delay, int step, int duration, bool loop) {
			_delay = delay;
			_step = step;
			_duration = duration;
			_loop = loop;
			_elapsed = 0;
		}
		/// <summary>
		/// Ticks run since the delay ended, 0.._duration.
		/// </summary>
		protected int Elapsed {
			get { return _elapsed; }
		}

		internal void Tick() {
			if (!_active) return;
			if (_delay > 0) {
				_delay--;
				return;
			}
			_elapsed += _step;
			if (_elapsed >= _duration) {
				if (_loop) {
					_elapsed = _duration > 0 ? _elapsed % _duration : 0;
				}
				else {
					_elapsed = _duration;
					Abort();
					_downstream.ontick();
					_downstream.onend();
					return;
				}
			}
			_downstream.ontick();
		}
	}
}
