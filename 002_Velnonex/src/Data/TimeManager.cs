/*
 * Keeps the application's current BTime and pushes each new value to registered Tick listeners,
 * with an optional last listener called after all of them. The time advances from a Windows Forms
 * timer, either by step per tick in local data mode or by one per second in minutely-tick mode, or
 * by external minute ticks that also restart the timer. Notification happens under the
 * DataSubscriberManager lock, so time changes and subscriber reservations are serialized.
 */
using System;
using System.Windows.Forms;

using System.Collections.Generic;
using System.Threading;

using Velnonex.Values;
using Poderosa;

namespace Velnonex.Data {
    public class TimeManager {

        public delegate void Tick(BTime time);
        private delegate void ExternalMinutelyTickDelegate(BTime t);

        private System.Windows.Forms.Timer _timer;
        private BTime _current;
        private int _step;

        private List<Tick> _listeners;
        /// <summary>
        /// Kept apart from _listeners so NotifyTimeListeners can invoke it after every ordinary
        /// listener.
        /// </summary>
        private Tick _lastListener; //all the other listeners must be called prior to this

        public TimeManager() {
            _listeners = new List<Tick>();
            _timer = new System.Windows.Forms.Timer();
            _current = new BTime(0);
        }
        public BTime Current {
            get { return _current; }
        }

        /// <summary>
        /// LastListenerはobsoteされるまで残す
        /// </summary>
        public void SetLastListener(Tick t) {
            _lastListener = t;
        }

        /// <summary>
        /// ローカル実行モードでの初期化
        /// </summary>
        public void StartLocalDataMode(BTime start, int step, double ratio) {
            _current = new BTime(start);
            // Interval is step seconds scaled by ratio: step 60 with ratio 2 gives 30000 ms per
            // tick.
            _timer.Interval = (int)((step * 1000) / ratio);
            _timer.Tick += new EventHandler(OnLocalTick);
            _step = step;
            _timer.Start();
        }

        public void InitMinutelyTickMode() {
            _timer.Interval = 1000;
            _timer.Tick += new EventHandler(OnSecondTick);
            _timer.Enabled = false;
        }
        


        /// <summary>
        /// Ensures the time is set on the UI thread, where the Windows Forms timer belongs; Invoke
        /// blocks the calling thread until it is done.
        /// </summary>
        internal void OnExternalMinutelyTick(BTime time) {
            if (BUtil.IsExecutingInMainThread)
                OnExternalMinutelyTickMain(time);
            else {
                Control mt = (Control)VelnonexRoot.MainThreadControl;
                if (!mt.IsDisposed)
                    mt.Invoke(new ExternalMinutelyTickDelegate(this.OnExternalMinutelyTickMain), new object[] { time });
            }
        }
        private void OnExternalMinutelyTickMain(BTime time) {
            if (_timer.Enabled)
                _timer.Stop(); //自動更新が動いていたら分の情報が何回も通知されないように停止させる
            ManualSetTime(time);
            if (_timer.Enabled)
                _timer.Stop();
            // Restarting here makes the next per-second tick fall one full interval after the
            // external minute.
            _timer.Start();
        }

        private void OnSecondTick(object sender, EventArgs args) {
            try {
                BTime nt = new BTime(_current.AsInt() + 1);
                ManualSetTime(nt);
                VelnonexRoot.DataSourceHost.DoSecondlyTask(nt);
            }
            catch (Exception ex) {
                RuntimeUtil.ReportException(ex);
            }
        }


        /// <summary>
        /// Ticks are 100 ns units, so dividing by 10000 gives milliseconds; the value is cast to
        /// int and is used only for comparing nearby readings such as reserve times.
        /// </summary>
        public int GetCurrentTimeMillis() {
            return (int)(DateTime.Now.Ticks / 10000L);
		}

        public void AddTimeManagerListener(Tick tick) {
            _listeners.Add(tick);
        }
        public void RemoveTimeManagerListener(Tick tick) {
            _listeners.Remove(tick);
        }
        public int TimerListenerCount { //応答ないヤツ探しに使う
            get { return _listeners.Count + (_lastListener == null ? 0 : 1); }
        }

        public void StopTimer() {
            _timer.Stop();
        }

        private void OnLocalTick(object sender, EventArgs args) {
            try {
				//ちょっと細工して11時05分から11時10分の間は80分先へ飛ばしている
				int cur = _current.AsInt();
				// For example cur 40000 becomes 44800 before the step is added.
				if (cur > 39900 && cur < 40200) {
					_current.LetInt(cur + 4800);
				}


                NotifyTimeListeners(_current.AsInt() + _step);

            }
            catch (Exception ex) {
                RuntimeUtil.ReportException(ex);
                throw ex;
            }
        }

        public void ManualSetTime(BTime time) {
            NotifyTimeListeners(time.AsInt());
        }

        private void NotifyTimeListeners(int newtime) {
            // Locking the DataSubscriberManager instance is the same lock its methods take with
            // lock(this), so listeners that reserve work see a consistent time and queue.
            lock (VelnonexRoot.DataSubscriberManager) { //クリティカルセクションにする
                _current.LetInt(newtime);
                if (_listeners.Count > 0) {
                    // Listeners are called from a copy, so a listener may add or remove listeners
                    // during the call.
                    Tick[] arytick = _listeners.ToArray();
                    foreach (Tick tick in arytick) {
                        tick(_current);
                    }
                }
                if (_lastListener != null)
                    _lastListener(_current);
            }
        }

    }
}
