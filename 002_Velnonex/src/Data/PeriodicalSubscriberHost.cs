using Velnonex.Values;

namespace Velnonex.Data {
    /// <summary>
    /// 時刻の通知ごとに、前回からIntervalSec秒以上経っていればPeriodicalProcessを呼びます。
    /// </summary>
    public class PeriodicalSubscriberHost : SubscriberHost {
        private int _lastTime;
        private bool _executed;

        public PeriodicalSubscriberHost(IPeriodicalDataSubscriber subscriber) : base(subscriber) {
        }

        public bool ProcessRequired(BTime now) {
            int t = now.AsInt();
            // A clock moved backwards (a new day or a restarted local timer) also runs it.
            if (_executed && t >= _lastTime && t - _lastTime < ((IPeriodicalDataSubscriber)Subscriber).IntervalSec)
                return false;
            _lastTime = t;
            _executed = true;
            return true;
        }

        protected override bool Execute(BTime time) {
            ((IPeriodicalDataSubscriber)Subscriber).PeriodicalProcess(new DataProcessArg(time));
            return false;
        }
    }
}
