/*
 * Queues data subscribers for execution and runs them on one background data thread. Callers on
 * other threads register real-time and periodical subscribers, then the Reserve methods add their
 * hosts to a waiting list under lock(this), reset _completeEvent and set _processEvent. The data
 * thread wakes on that signal or every 100 ms, takes the waiting list as a batch, holds back
 * real-time entries still inside their thinning time, executes the rest outside the lock and posts
 * each subscriber's NotifyDelegate to the UI thread. It sets _completeEvent after every pass,
 * which Terminate and WaitDataProcessComplete wait on. Start must run before any Reserve call or
 * Terminate, because it creates both events.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Velnonex;
using Velnonex.Forms;
using Velnonex.Values;
using Poderosa;

using Brarevan.Collections;

namespace Velnonex.Data {

  public class DataSubscriberManager {
    //順序情報を持つ
    private LinkedList<RealTimeSubscriberHost> _realTimeSubscribers;
    private LinkedList<PeriodicalSubscriberHost> _periodicalSubscribers;

    /// <summary>
    /// Hosts queued for the next pass; AddWaitingSubscriber keeps at most one occurrence of each
    /// host.
    /// </summary>
    private List<SubscriberHost> _waitingSubscribers;

    private bool _terminateFlag;
    private Thread _workThread;
    private ManualResetEvent _processEvent, _completeEvent;

    public DataSubscriberManager() {
      _realTimeSubscribers = new LinkedList<RealTimeSubscriberHost>();
      _periodicalSubscribers = new LinkedList<PeriodicalSubscriberHost>();
      _waitingSubscribers = new List<SubscriberHost>();
    }

    /// <summary>
    /// The condition is checked right away on the calling thread; when it is not Async the
    /// subscribe result and UI notification happen synchronously here. The entry is kept for both
    /// Succeeded and Async, and dropped only on Failed.
    /// </summary>
    public void AddRealtimeSubscriber(IRealTimeDataSubscriber subscriber, SubscribeRequest req) {
      lock (this) {
        RealTimeSubscriberHost entry = new RealTimeSubscriberHost(subscriber, req);
        AsyncOpResult r = CheckAndStockBasedSubscriberCondition(entry);
        if (r != AsyncOpResult.Failed)
          _realTimeSubscribers.AddLast(entry);
      }
    }

    /// <summary>
    /// Placing IntraDayTrade subscribers at the front makes ReserveExecByTime queue them ahead of
    /// the others in the same pass.
    /// </summary>
    public void AddPeriodicalSubscriber(IPeriodicalDataSubscriber subscriber) {
      lock (this) {
        //別の場所でのIFの見直しまでのworkaroundだが、よほどのことが無い限り問題がないはず
        //Trade daily/intradayは現状Tickの通知開始後に起動されることが無い
        if (subscriber is IntraDayTrade)
          _periodicalSubscribers.AddFirst(new PeriodicalSubscriberHost(subscriber));
        else
          _periodicalSubscribers.AddLast(new PeriodicalSubscriberHost(subscriber));
      }
    }

    /// <summary>
    /// Searches by subscriber reference and calls the private host overload, which also cleans up
    /// the connection; returning at once keeps the list from being iterated after it is modified.
    /// </summary>
    public bool RemoveRealTimeSubscriber(IRealTimeDataSubscriber ds) {
      lock (this) {
        foreach (RealTimeSubscriberHost e in _realTimeSubscribers) {
          if (e.Subscriber == ds) {
            RemoveRealTimeSubscriber(e);
            return true;
          }
        }
        return false;
      }
    }

    public bool RemovePeriodicalSubscriber(IPeriodicalDataSubscriber ds) {
      lock (this) {
        foreach (PeriodicalSubscriberHost e in _periodicalSubscribers) {
          if (e.Subscriber == ds) {
            RemovePeriodicalSubscriber(e);
            return true;
          }
        }
        return false;
      }
    }

    /// <summary>
    /// Used by the data thread to drop a subscriber whose ExecuteInDataThread reported completion.
    /// </summary>
    private void RemoveSubscriber(SubscriberHost e) {
      if (e is RealTimeSubscriberHost)
        RemoveRealTimeSubscriber((RealTimeSubscriberHost)e);
      else if (e is PeriodicalSubscriberHost)
        RemovePeriodicalSubscriber((PeriodicalSubscriberHost)e);
    }

    //これらのメソッドは常にDataスレッドで呼ばれる
    private void RemoveRealTimeSubscriber(RealTimeSubscriberHost e) {
      _realTimeSubscribers.Remove(e);
      e.CleanupConnection();
    }

    private void RemovePeriodicalSubscriber(PeriodicalSubscriberHost e) {
      _periodicalSubscribers.Remove(e);
    }

    public bool IsStarted {
      get {
        return _workThread != null;
      }
    }
    /// <summary>
    /// Events start as process unsignalled and complete signalled, so a WaitOne on _completeEvent
    /// before any request returns immediately. Calling Start twice would create a second thread and
    /// replace the events.
    /// </summary>
    public void Start() {
      _processEvent = new ManualResetEvent(false);
      _completeEvent = new ManualResetEvent(true);
      _terminateFlag = false;
      _workThread = new Thread(new ThreadStart(this.DataThreadEntryPoint));
      _workThread.Name = "Velnonex DataThread";
      _workThread.IsBackground = true;
      _workThread.Start();
    }

    public bool IsTerminated {
      get {
        return !_workThread.IsAlive;
      }
    }

    /// <summary>
    /// Resetting complete before signalling process guarantees that the WaitOne returns only after
    /// the data thread reaches its next Set, after which it breaks out of the loop.
    /// </summary>
    public void Terminate() {
      _terminateFlag = true;
      _completeEvent.Reset();
      _processEvent.Set();
      _completeEvent.WaitOne(); //まだループの中にいるはず
      _processEvent.Close();
      _completeEvent.Close();
    }

    //初回だけ他スレッド
    private AsyncOpResult CheckAndStockBasedSubscriberCondition(StockBasedSubscriberHost entry) {
      // Async means the condition will be settled later; ReserveExecByStock rechecks such entries
      // when data arrives.
      AsyncOpResult result = entry.CheckCondition();
      if (result != AsyncOpResult.Async) { //asyncの場合はここではやらない
        entry.CallSubscribeResult();
        if (entry.Subscriber.NotifyDelegate != null)
          ExecNotifyDelegate(entry.Subscriber.NotifyDelegate);
      }
      return result;
    }

    public void ReserveExec(IDataSubscriber subscriber) {

      lock (this) {
        SubscriberHost host = FindEntry(subscriber);
        // ReserveExec assumes the subscriber is registered; FindEntry returns null for an unknown
        // one.
        if (AddWaitingSubscriber(host, AsyncOpResult.Succeeded)) {
          this._completeEvent.Reset();
          this._processEvent.Set();
        }
      }
    }

    //本スレッドだけから呼ばれる
    //subscriberが初期化済みでない場合は呼び出さないようにしましょう
    public void ReloadSubscriber(IRealTimeDataSubscriber subscriber) {
      lock (this) {
        StockBasedSubscriberHost entry = FindEntry(subscriber) as StockBasedSubscriberHost;
        // An Async reload is not queued now; otherwise the entry is queued with the reload result.
        AsyncOpResult result = entry.StartReload();
        if (result != AsyncOpResult.Async)
          if (AddWaitingSubscriber(entry, result)) {
            this._completeEvent.Reset();
            this._processEvent.Set();
          }
      }
    }


    public void ReserveExecByStock(Stock stock, SubscribeDataKind datakind) {
      lock (this) {
        bool execute = false;
        // Entries not yet ready have their condition rechecked on each call, so a subscriber
        // waiting for data becomes runnable as soon as a notification makes its condition hold.
        foreach (RealTimeSubscriberHost entry in _realTimeSubscribers) {
          if (entry.Status == PrimaryDataStatus.Error)
            continue;
          else if (!entry.IsReadyToExecute) { //初期化中はここに入ることもあるというだけ
            AsyncOpResult result = entry.CheckCondition();
            if (result == AsyncOpResult.Async) //asyncの場合はまだ条件が未成立
              continue;
            execute = AddWaitingSubscriber(entry, result);
          }
          else {
            if (entry.ProcessRequired(stock, datakind))
              execute = AddWaitingSubscriber(entry, AsyncOpResult.Succeeded);
          }
        }
        if (execute) {
          this._completeEvent.Reset();
          this._processEvent.Set();
        }
      }
    }

    /// <summary>
    /// Same flow as ReserveExecByStock, but an entry is queued when any stock in the set concerns
    /// it.
    /// </summary>
    public void ReserveExecByMultipleStock(Brarevan.Collections.HashSet<Stock> stocks, SubscribeDataKind datakind) {
      lock (this) {
        bool execute = false;
        foreach (RealTimeSubscriberHost entry in _realTimeSubscribers) {
          if (entry.Status == PrimaryDataStatus.Error)
            continue;
          else if (!entry.IsReadyToExecute) { //初期化中はここに入ることもあるというだけ
            AsyncOpResult result = entry.CheckCondition();
            if (result == AsyncOpResult.Async) //asyncの場合はまだ条件が未成立
              continue;
            execute = AddWaitingSubscriber(entry, result);
          }
          else {
            if (entry.ProcessRequiredForAnyStock(stocks, datakind))
              execute = AddWaitingSubscriber(entry, AsyncOpResult.Succeeded);
          }
        }
        if (execute) {
          this._completeEvent.Reset();
          this._processEvent.Set();
        }
      }
    }

    
//store data error
    public void ReserveErrorByStock(Stock stock, SubscribeDataKind datakind, string errormessage) {
      lock (this) {
        bool execute = false;
        // Error-status entries are skipped, so a subscriber receives the error for a stock only
        // once.
        foreach (RealTimeSubscriberHost entry in _realTimeSubscribers) {
          if (entry.Status == PrimaryDataStatus.Error)
            continue;
          else if (entry.ProcessRequired(stock, datakind))
            execute = AddErrorSubscriber(entry, stock, errormessage);
        }
        if (execute) {
          this._completeEvent.Reset();
          this._processEvent.Set();
        }
      }
      // Shown outside the lock so the data manager is not held while the UI error is scheduled.
      if (BUtil.UnderApplication) {
        VelnonexRoot.UIError.ShowLater(UIError.ErrorType.StockLocalError, null, errormessage);
      }
    }

        /// <summary>
        /// Periodical hosts are asked in list order whether the new time needs processing and
        /// queued accordingly.
        /// </summary>
        public void ReserveExecByTime(BTime current) {
            lock (this) {
                bool execute = false;
                foreach (PeriodicalSubscriberHost entry in _periodicalSubscribers) {
                    if (entry.ProcessRequired(current)) {
                        //毎分リストを表示したままだと、途中から追加された銘柄のデータは配信されてこない
                        //daily系には問題はないが、清算値換算だと重要かもしれない
                        //RealTimeSubscriber(リスト取引)の場合には銘柄の追加を気にして条件を再チェックしている

                        //至る所で同時多発的に起こることが予想され、それぞれのTickサブスクライバは一つのスレッドで実行できるので、書き込み处理を単純化するため、直列化する
                        execute = AddWaitingSubscriber(entry, AsyncOpResult.Succeeded);
                    }
                }
                if (execute) {
                    this._completeEvent.Reset();
                    this._processEvent.Set();
                }
            }
        }

        /// <summary>
        /// Drops only what is queued; a pass that has already taken its batch still runs it.
        /// </summary>
        public void CancelWaitingSubscribers() {	//メッセージに応じ、キャンセルする
            lock (this) {
                _waitingSubscribers.Clear();
            }
        }
        public bool LoadingSubscriberExists {
          get {
            lock (this) {
              foreach (RealTimeSubscriberHost entry in _realTimeSubscribers) {
                if (entry.Status == PrimaryDataStatus.Preparing)
                  return true;
              }
              return false;
            }
          }
        }

        /// <summary>
        /// ReserveTime is refreshed even when the entry is already queued, so repeated reservations
        /// push back the thinning deadline: with ThinningTime 500, reserves at 1000 and 1300 make
        /// it eligible from 1800.
        /// </summary>
        private bool AddWaitingSubscriber(SubscriberHost entry, AsyncOpResult result) {
            //存在しなかったなら、追加
            bool execute = false;
            if (!_waitingSubscribers.Contains(entry)) {
                _waitingSubscribers.Add(entry);
                execute = true;
            }
            entry.ReserveTime = VelnonexRoot.TimeManager.GetCurrentTimeMillis();
            return execute;
        }

        /// <summary>
        /// Error status and connection cleanup are applied only when the entry is newly queued.
        /// </summary>
        private bool AddErrorSubscriber(RealTimeSubscriberHost entry, Stock stock, string message) {
            bool execute = false;
            if (!_waitingSubscribers.Contains(entry)) {
                _waitingSubscribers.Add(entry);
                entry.SetErrorStatus(stock, message);
                entry.CleanupConnection();
                execute = true;
            }
            entry.ReserveTime = VelnonexRoot.TimeManager.GetCurrentTimeMillis();
            return execute;
        }
        
        /// <summary>
        /// The first request-and-wait can be released by a pass that was already running and missed
        /// the latest queue; the second round guarantees a full pass that started after this call.
        /// Deferred thinning entries may still stay queued.
        /// </summary>
        public void WaitDataProcessComplete() { //UIスレッドからMessageのためにDM#Executeが呼ばれるとき
            lock (this) {
                this._completeEvent.Reset();
                this._processEvent.Set();
            }
            this._completeEvent.WaitOne(); //Completeは何度でるかわからないので要求と終了を区別している
            lock (this) {
                this._completeEvent.Reset();
                this._processEvent.Set();
            }
            this._completeEvent.WaitOne(); //Completeは何度でるかわからないので要求と終了を区別している ProcessCompleteを通るSubscriberに対して、
        }                                                                                         

        private SubscriberHost FindEntry(IDataSubscriber ds) {
            foreach (SubscriberHost entry in _realTimeSubscribers) {
                if (entry.Subscriber == ds)
                        return entry;
            }
            foreach (SubscriberHost entry in _periodicalSubscribers) {
                if (entry.Subscriber == ds)
                        return entry;
            }
            return null;
        }

        /// <summary>
        /// Invoke blocks the caller until the UI thread has run the delegate; nothing is done if
        /// the control is missing or has no handle yet.
        /// </summary>
        private void ExecNotifyDelegate(DataThreadToMainThread notifier) {//呼び出すと、指定したデータ購読側で持つ関数が、UIスレッドで呼ばれます
            Control c = GetMainThreadControl();
            if (c != null && GetMainThreadControl().IsHandleCreated) {
                if (c.InvokeRequired)
                    c.Invoke(notifier);
                else
                    notifier();
            }
        }
        //---------------------------------データスレッドと共通呼出
        [STAThread]
        private void DataThreadEntryPoint() {
            LinkedList<IAsyncResult> asynclist = new LinkedList<IAsyncResult>();
            List<SubscriberHost> local_subscribers = new List<SubscriberHost>();

            BTime time = new BTime(0); //データスレッドが時刻を知っておくため
            try {
                while (true) {
                    // The timeout means a pass also runs every 100 ms without a signal, which is
                    // how entries deferred by thinning are eventually executed.
                    _processEvent.WaitOne(100, false); //トリガ 100msとか、たまに呼び出されるほうが、ksesのためにも他のタスクのためにもいい
                    if (!_terminateFlag) {
                        // The batch is copied and the queue cleared under the lock, and
                        // _processEvent is reset there too, so a Reserve call after this point
                        // sets it again and wakes the next pass.
                        lock (this) {
                            time.Let(VelnonexRoot.TimeManager.Current);
                            local_subscribers.Clear();
                            local_subscribers.AddRange(_waitingSubscribers);
                            _waitingSubscribers.Clear();

                            CheckThinning(local_subscribers);

                            _processEvent.Reset();
                        }

                        // Subscribers run outside the lock so Reserve calls from other threads are
                        // not blocked while data is processed.
                        foreach (SubscriberHost entry in local_subscribers) { //データスレッドを待たせなくていいように一片ずつ取り出すことが大事	    		
                            try {
                                bool complete = entry.ExecuteInDataThread(time);
                                DataThreadToMainThread notifier = entry.Subscriber.NotifyDelegate;
                                if (notifier != null && GetMainThreadControl() != null && GetMainThreadControl().IsHandleCreated) {
                                    asynclist.AddLast(GetMainThreadControl().BeginInvoke(notifier));
                                }

                                if (complete)
                                    RemoveSubscriber(entry);

                                // On termination the rest of the batch is not executed.
                                if (_terminateFlag)
                                    break;
                            }
                            catch (Exception ex) {
                                // A failing subscriber is reported and the loop goes on with the
                                // next one; the subscriber stays registered.
                                HandleException(entry, ex);
                            }
                        }
                    }
                    // Set after every pass, including empty timed-out ones, so waiters are
                    // released once per loop.
                    _completeEvent.Set();

                    if (_terminateFlag)
                        break;

                    //非同期に呼びだしている都合上、終わった奴を回収しない時もあるので完了した奴はconsumeする
                    if (asynclist.Count > 0) {
                        Control c = GetMainThreadControl();
                        // Only completed BeginInvoke results are ended and removed; pending ones
                        // stay for a later pass.
                        LinkedListUtil.ActionWithRemove(asynclist, delegate(IAsyncResult ar) {
                            if (ar.IsCompleted) {
                                SafeEndInvoke(c, ar);
                                return true;
                            }
                            else {
                                return false;
                            }
                        });
                    }
                }
            }
            catch (Exception ex) {
                if (BUtil.UnderApplication) RuntimeUtil.ReportException(ex);
            }
            finally {
                // If the loop dies from an exception, complete is set so threads waiting on it do
                // not hang; on termination it was already set before the break.
                if (!_terminateFlag)
                    _completeEvent.Set();
            }
        }

        /// <summary>
        /// Runs under the lock right after _waitingSubscribers was cleared, so it only ever holds
        /// the entries put back here. With ReserveTime 1000 and ThinningTime 300, the entry is
        /// deferred at 1200 and runs in the first pass from 1300.
        /// </summary>
        private void CheckThinning(List<SubscriberHost> local_subscribers) {
            int current = VelnonexRoot.TimeManager.GetCurrentTimeMillis();
            bool somefound = false;
            foreach (SubscriberHost entry in local_subscribers) {
                IRealTimeDataSubscriber realtimesubscriber = entry.Subscriber as IRealTimeDataSubscriber;
                if (realtimesubscriber != null && (entry.ReserveTime + realtimesubscriber.ThinningTime) > current) {
                    _waitingSubscribers.Add(entry);
                    somefound = true;
                }
            }
            if (somefound) {
                foreach (SubscriberHost th in _waitingSubscribers) {
                    local_subscribers.Remove(th);
                }
            }
        }

        private void HandleException(SubscriberHost ds, Exception ex) {
            Exception lastEx = ds.LastException;
            if (BUtil.UnderApplication)
                RuntimeUtil.ReportException(ex);
        }


        private Control GetMainThreadControl() {
            return VelnonexRoot.MainThreadControl;
        }
        /// <summary>
        /// ObjectDisposedException is swallowed because the UI control may have been disposed
        /// before the result is collected.
        /// </summary>
        private static void SafeEndInvoke(Control c, IAsyncResult ar) {
            try {
                c.EndInvoke(ar);
            }
            catch (ObjectDisposedException) {
            }
        }

  }
}
