/*
 * Connects the external data source environment to the application: connection status, login and
 * resume, market time, heartbeats and order/position refreshes. Callbacks from the source, some on
 * a stream thread, are moved to the main thread with Invoke where UI work is needed. Order events
 * do not refresh at once. UpdateOrderListRefreshRequest records a due time under a lock on a
 * shared request object, and DoSecondlyTask, called with each second's time, sends heartbeats and
 * runs the pending refresh when it falls due. Initialize must be called before any member that
 * uses _dataSource.
 */
using System;
using System.Threading;
using System.Windows.Forms;

using Poderosa;
using Poderosa.Util;
using Poderosa.Forms;
using Poderosa.Commands;

using Velnonex.Commands;
using Velnonex.Data;
using Velnonex.Environment;
using Velnonex.Forms;
using Velnonex.Ordering;
using Velnonex.Values;

namespace Velnonex.Data {
	public class DataSourceHost : IDataSourceHost , IAdaptable {
		IDataSourceEnvironment _dataSource;
		DataSourceStatus _dataSourceStatus;
		/// <summary>
		/// Becomes true on the first successful login. Until then, entering offline mode clears the
		/// stock collection, and post-registration has not run yet.
		/// </summary>
		bool _loginAtLeastOnce;
		/// <summary>
		/// Hold credentials only between BeginLogin and CompleteAsyncLogin, which resets them to
		/// empty.
		/// </summary>
		string _lastAccount , _lastPassword;
		/// <summary>
		/// A single time object changed in place with LetInt. The same instance is handed to the
		/// time manager and read when scheduling refreshes.
		/// </summary>
		BTime _currentTime;
		OrderAndPositionRefreshRequest _orderAndPositionRefreshRequest;
		/// <summary>
		/// Times of the last heartbeats sent, in BTime's int form. They start at 0, so the first
		/// check after connecting normally fires.
		/// </summary>
		int _lastStreamHeartBeatTime;
		int _lastWebHeartBeatTime;

		public DataSourceHost() {
			_orderAndPositionRefreshRequest = new OrderAndPositionRefreshRequest();
			_dataSourceStatus = DataSourceStatus.Empty;
			_currentTime = new BTime(0);		//to prevent several exceptions
			_lastAccount = _lastPassword = "";
		}

		public DataSourceStatus CurrentStatus { get { return _dataSourceStatus; } }
		public bool IsConnected { get { return _dataSourceStatus==DataSourceStatus.Connected; } }
		public IDataSourceEnvironment ExternalEnvironment { get { return _dataSource; } }
		public void Initialize( IDataSourceEnvironment de ) { _dataSource = de; }

		/// <summary>
		/// The source's time is moved back by QuoteTimeMargin before it is stored and passed on as
		/// a minute tick.
		/// </summary>
		public void NotifyCurrentTime( int time ) {
			//現在時刻の変更をUIスレッドに通知するのであれば，呼び出し回数のことは気にしたくないので低頻度で投げる
			//いまやNotifyCurrentTimeは必ずUIスレッドで呼ばれている
			_currentTime.LetInt( time - VelnonexRoot.FixedPreferences.QuoteTimeMargin );
			VelnonexRoot.TimeManager.OnExternalMinutelyTick( _currentTime );
		}

		//delegateを踏みたくないので，ここでItemを返す。mainthreadから呼ばれる
		public void NotifyTrade( string orderCode , OrderStatusCodeCategory category , bool completed , int time , int price , int volume ) {
			// Trades for order codes that cannot be found are dropped without notice.
			TradeOrderItem torder = VelnonexRoot.OrderDataProvider.FindOrGetTradeOrderItemByID( orderCode , category );
			if( torder==null ) {
				return;
			}
			TradeOrderItem.Element telem = new TradeOrderItem.Element();
			telem.Time = new BTime( time );
			// The raw price goes back through the item's reverse price adjustment before it is
			// stored in the element.
			telem.Price = torder.AdjustReversePriceI( price );	//価格安定還元プロパティー
			telem.Volume = volume;
            // Runs NotifyTradeMain synchronously on the main thread.
            VelnonexRoot.MainThreadControl.Invoke( new NotifyTradeDelegate( NotifyTradeMain ) , torder , telem );
		}
		delegate void NotifyTradeDelegate( TradeOrderItem item , TradeOrderItem.Element elem );

		/// <summary>
		/// The refresh category comes from the stock's profile (derivatives count as Future, others
		/// as Stock), not from the caller's category. Exceptions are reported here so they do not
		/// propagate back through Invoke.
		/// </summary>
		private void NotifyTradeMain( TradeOrderItem item , TradeOrderItem.Element elem ) {
			try {
				if( VelnonexRoot.FixedPreferences.Ordering.ShowTradeNotification ) {
					//必要ならポップアップ
					OrderingPlugin.Instance.Commands.OpenTradeNotification(
						VelnonexPlugin.Instance.WindowManager.ActiveWindow , item , elem );
				}
				//リフレッシュリクエストを積む
				UpdateOrderListRefreshRequest( item , true , item.Stock.Profile.IsDerivative?OrderStatusCodeCategory.Future:OrderStatusCodeCategory.Stock );
			}
			catch( Exception pe ) {
				RuntimeUtil.ReportException( pe );
			}
		}

		/// <summary>
		/// Ignore events change nothing. Changed and Accepted only schedule an order refresh; any
		/// other event may also schedule a position refresh.
		/// </summary>
		public void UpdateOrderStatus( string orderCode , OrderStatusCodeCategory category , OrderStatusEvent eventCode ) {
			if( eventCode==OrderStatusEvent.Ignore ) 
				return;
			VelnonexRoot.OrderDataProvider.UpdateOrderStatus( orderCode , eventCode );
			// May be null when the code is unknown; a null item leads to refreshing all orders.
			TradeOrderItem item = VelnonexRoot.OrderDataProvider.FindTradeOrderItemByID( orderCode );
			UpdateOrderListRefreshRequest( item , eventCode!=OrderStatusEvent.Changed && eventCode!=OrderStatusEvent.Accepted , category ); //更新区分判定はUpdateOrderListに移譲
		}

		/// <summary>
		/// If the suppress window since the last run has passed, the request restarts for this item
		/// and falls due now. Otherwise it is pushed to now plus the suppress time, and an event
		/// for a different or null item escalates to refreshing all orders. Example: suppress 10,
		/// last run at 100, event at 105 gives a due time of 115; another order's event at 107
		/// moves it to 117 and sets allOrderRefreshRequired.
		/// </summary>
		private void UpdateOrderListRefreshRequest( TradeOrderItem item , bool position_refresh_required , OrderStatusCodeCategory category ) {
			//次の更新が10秒後に行われるようにする。stream消化用スレッドとexecteMethodServerInP1から呼ばれる
			lock( _orderAndPositionRefreshRequest ) {
                if (_orderAndPositionRefreshRequest.lastExecutionTime + _dataSource.ConnectionInfo.OrderStatusRefreshSuppressTime <= _currentTime.AsInt())
                {
                    _orderAndPositionRefreshRequest.Reset( item );
                    _orderAndPositionRefreshRequest.reservedTime = _currentTime.AsInt();	//ここから通常は5秒後
                }
                else
                {
                    _orderAndPositionRefreshRequest.reservedTime = _currentTime.AsInt() + _dataSource.ConnectionInfo.OrderStatusRefreshSuppressTime;
                    if( !_orderAndPositionRefreshRequest.allOrderRefreshRequired ) {
                        if( item == null || _orderAndPositionRefreshRequest.orderItem.UniqueString != item.UniqueString )
                            _orderAndPositionRefreshRequest.allOrderRefreshRequired = true;
                    }
                }
				//現物と信用(未建玉一括リフレッシュ)
				if( position_refresh_required && VelnonexRoot.FixedPreferences.Ordering.PositionRefreshByTrade ) {
					// The flags are OR-ed, so a category requested once stays requested until the
					// next Reset.
					_orderAndPositionRefreshRequest.stockPositionRefreshRequired       |= category==OrderStatusCodeCategory.Stock;
					_orderAndPositionRefreshRequest.derivativePositionRefreshRequired  |= (category==OrderStatusCodeCategory.Future || category==OrderStatusCodeCategory.Option);
				}
			}
		}

		/// <summary>
		/// One pending request shared by every caller; all fields are read and written under a lock
		/// on this object.
		/// </summary>
		private class OrderAndPositionRefreshRequest {
			/// <summary>
			/// 0 means no refresh is pending.
			/// </summary>
			public int reservedTime ;
			public int lastExecutionTime;		//発注ウィンドウを操作すると，頻繁に起きる
			public TradeOrderItem orderItem;	//取消や訂正したときに入る
			public bool stockPositionRefreshRequired;
			public bool derivativePositionRefreshRequired;
			public bool allOrderRefreshRequired;

			public void Reset( TradeOrderItem item ) {
				orderItem = item;
				reservedTime = 0;
				stockPositionRefreshRequired = false;
				derivativePositionRefreshRequired = false;
				// A null item cannot be refreshed on its own, so it forces a refresh of all
				// orders.
				allOrderRefreshRequired = item==null;
			}
		}

		/// <summary>
		/// Does nothing while the application is exiting. Otherwise it always queues a fatal-exit
		/// error message for later display. DisconnectStream stops the stream and marks
		/// Disconnected here, then refreshes the UI on the main thread; ForceQuit runs logout and
		/// exit on the main thread.
		/// </summary>
		public void NotifyMessage( string message , NotifyMessageAction action ) {
			try {
				// Thread Safety
				if( VelnonexPlugin.Instance.PoderosaApplication.IsExitingApplication )
					return;
				//Enquea。stream消化用スレッドから呼ばれる
				VelnonexRoot.UIError.ShowLater( UIError.ErrorType.FatalExit , null , message );
				
				if( action==NotifyMessageAction.DisconnectStream ) {
					_dataSource.DisconnectStream();
					this._dataSourceStatus = DataSourceStatus.Disconnected;
					VelnonexRoot.MainThreadControl.Invoke( new VoidVoidDelegate( this.AdjustUI ) );	//一応
				}
				else if( action==NotifyMessageAction.ForceQuit ) {
					VelnonexRoot.MainThreadControl.Invoke( new VoidVoidDelegate( this.LogoutAndQuit ) );
				}
			}
			catch( Exception pe ) {
				RuntimeUtil.ReportException( pe );
			}
		}

		public IAdaptable GetAdapter( Type adapter ) {
			return BUtil.DefaultGetAdapter( this , adapter );
		}

		public AbstractStockProfile FindStockProfile( string code ) {
			return VelnonexRoot.GlobalStockCollection.FindExact( code );
		}

		public DerivativeStockProfile FindDerivativeStockProfile( string code , bool includes_hidden ) {
			return VelnonexRoot.GlobalStockCollection.FindDerivativeStockProfile( code , includes_hidden , EveningSessionAware.Preference );
		}


		/// <summary>
		/// Needs a connection and a profile that is neither hidden nor a market index. Plain or
		/// random stock profiles also need a primary listing that is not obsolete. Any other
		/// profile is cast as a derivative and refused when it is a concatenated future.
		/// </summary>
		public bool CanOpenRealtimeData( Stock stock ) {
			if( !this.IsConnected )
				return false;
			AbstractStockProfile prof = stock.Profile;
			if( (prof.Flags & StockProfileFlags.Hidden)!=0 )
				return false;
			if( prof is MarketIndex )
				return false;
			if( prof is BasicStockProfile || prof is RandomStock ) {
				if( prof.Primary==null )
					return false;	//market code=="\0"
				if( (prof.Primary.StockFlags & StockFlags.Obsolete)!=0 )
					return false;
				else
					return true;
			}
			else {
				DerivativeStockProfile dp = prof as DerivativeStockProfile;
				return !dp.ConcatinatedFuture;
			}
		}

		public int GetCurrentOrderingDate() {
			// When not connected, today's date from the local clock is used instead of the
			// source's date.
			return this.CurrentStatus==DataSourceStatus.Connected? _dataSource.CurrentDate:BDate.DateTimeToInt( DateTime.Now );
		}

		//時刻を受け取るだけでpublishしない
		public void DoSecondlyTask( Values.BTime time_ ) {
			// Stores the time into the shared _currentTime, which UpdateOrderListRefreshRequest
			// reads.
			int time = time_.AsInt();
			_currentTime.LetInt( time );
			// Sent only while connected, 3 seconds early: with an interval of 60 and the last
			// heartbeat at 1000, it goes once time reaches 1057. An interval of 0 or less turns it
			// off.
			if( this.CurrentStatus==DataSourceStatus.Connected
				&& _dataSource.ConnectionInfo.StreamHeartBeatInterval>0
				&& time>=(_lastStreamHeartBeatTime + _dataSource.ConnectionInfo.StreamHeartBeatInterval-3) ) {	//3秒くらい余裕をみる
				_dataSource.SendStreamHeartBeat();
				_lastStreamHeartBeatTime = time;
			}
			// Web heartbeats continue while Disconnected as well, not only while Connected.
			if( this.CurrentStatus==DataSourceStatus.Connected || this.CurrentStatus==DataSourceStatus.Disconnected ) {
				if( _dataSource.ConnectionInfo.WebHeartBeatInterval>0
					&& time>=(_lastWebHeartBeatTime + _dataSource.ConnectionInfo.WebHeartBeatInterval-3) ) {
					_dataSource.SendWebHeartBeat();
					_lastWebHeartBeatTime = time;
				}
			}
			lock( _orderAndPositionRefreshRequest ) {
				// Runs once per reservation. Afterwards reservedTime returns to 0, and
				// lastExecutionTime starts the next suppression window.
				if( _orderAndPositionRefreshRequest.reservedTime!=0 && _orderAndPositionRefreshRequest.reservedTime<=time ) {
					//ポジションをリフレッシュ
					if( _orderAndPositionRefreshRequest.stockPositionRefreshRequired) 
						VelnonexRoot.OrderDataProvider.StockPosition.Refresh();
					if( _orderAndPositionRefreshRequest.derivativePositionRefreshRequired) 
						VelnonexRoot.OrderDataProvider.DerivativePosition.Refresh();
					//銘柄固有のではなく，全部一挙リフレッシュ。
					if( _orderAndPositionRefreshRequest.allOrderRefreshRequired) {
						VelnonexRoot.OrderDataProvider.StockOrder.Refresh();
						VelnonexRoot.OrderDataProvider.DerivativeOrder.Refresh();
					}
					else 
						VelnonexRoot.OrderDataProvider.RefreshOrder( _orderAndPositionRefreshRequest.orderItem );
					_orderAndPositionRefreshRequest.lastExecutionTime = time;
					_orderAndPositionRefreshRequest.reservedTime = 0;  
				}
			}
		}
		
		/// <summary>
		/// Connected and Offline count as ready; any other status goes to login or resume.
		/// </summary>
		public CommandResult CheckDataSource() {
			//ログインが必要ならログインダイアログを出現させる
			if( this.CurrentStatus==DataSourceStatus.Connected || this.CurrentStatus==DataSourceStatus.Offline ) 	//ストリーミングが開いている 又は 既にオフラインモード
				return CommandResult.Succeeded;
			else 
				return LoginOrResume();
		}

		/// <summary>
		/// Returns Ignored unless connected; errors are reported silently and give Failed. The
		/// status itself is not changed here.
		/// </summary>
		public CommandResult Logout() {
			if( this.CurrentStatus==DataSourceStatus.Connected ) {
				try {
					_dataSource.Logout();
					return CommandResult.Succeeded;
				}
				catch( Exception pe ) {
					RuntimeUtil.SilentReportException( pe );
					return CommandResult.Failed;
				}
			}
			else 
				return CommandResult.Ignored;
		}

		private void LogoutAndQuit() {
			try {
				Logout();
				VelnonexRoot.ExitApplication();
			} catch( Exception pe ) {
				RuntimeUtil.SilentReportException( pe );
			}
		}

		/// <summary>
		/// From Empty or Offline it shows the login dialog with the saved account, and the saved
		/// password only when AutoPassword is on. Cancel gives Cancelled and any other dialog
		/// result gives Succeeded; the real outcome arrives later in CompleteAsyncLogin.
		/// Disconnected resumes the stream; other statuses give Ignored.
		/// </summary>
		public CommandResult LoginOrResume() {
			if( this.CurrentStatus==DataSourceStatus.Empty || this.CurrentStatus==DataSourceStatus.Offline ) {	//全然ログインしていない or オフライン中
				if( this.CurrentStatus==DataSourceStatus.Offline ) {
					//ログイン以前にオフラインモードを解除する。そうしないとウィンドウがドッキングしない上にioeがセーブされてしまう
					IPoderosaCommand closecommand = VelnonexPlugin.Instance.CommandManager.Find( "org.poderosa.core.window.closeall" );
					VelnonexPlugin.Instance.CommandManager.Execute( closecommand , VelnonexPlugin.Instance.WindowManager.ActiveWindow , new IAdaptable[0] );
				}
				Velnonex.Environment.FixedPreferences fpref = VelnonexRoot.FixedPreferences;
				DialogResult result = _dataSource.ShowLoginDialog( VelnonexPlugin.Instance.MainWindow , fpref.SavedAccount , fpref.AutoPassword?fpref.SavedPassword:"" );
				return result!=DialogResult.Cancel? CommandResult.Succeeded : CommandResult.Cancelled;
			}
			else if( this.CurrentStatus==DataSourceStatus.Disconnected ) {			//ストリームが停止してしまっている
				return ResumeStream();
			}
			else
				return CommandResult.Ignored;
        }

		/// <summary>
		/// On Failed, the message the source filled in is shown. A thrown exception shows its
		/// message and exits the application.
		/// </summary>
		public CommandResult ResumeStream() {
			try {
				string message=null;
				AsyncOpResult result = _dataSource.ResumeStream( ref message );	/*意味のあるResultが帰るかどうかは実装次第 */

				if( result==AsyncOpResult.Failed ) {
					BUtil.ShowWarningMessageBox( message );	
					return CommandResult.Failed;
				}
				else
					return CommandResult.Succeeded;
			}
			catch( Exception pe ) {	//Failed ResumeMessage
				BUtil.ShowWarningMessageBox( pe.Message );	
				VelnonexRoot.ExitApplication();
				return CommandResult.Failed;
			}
		}
		public CommandResult DisconnectStream() {
			_dataSource.DisconnectStream();
			this._dataSourceStatus = DataSourceStatus.Disconnected;
			AdjustUI();
			return CommandResult.Succeeded;
		}


		/// <summary>
		/// Clears the global stock collection before logging in and keeps the credentials until the
		/// login completes.
		/// </summary>
		void IDataSourceHost.BeginLogin( string account , string password ) {
			VelnonexRoot.GlobalStockCollection.Clear();
			_lastAccount = account;
			_lastPassword = password;
		}

		void IDataSourceHost.EnterToOfflineMode() {
			// Stocks are cleared only if no login has succeeded yet, so a previous session's
			// stocks are kept.
			if( !_loginAtLeastOnce )
				VelnonexRoot.GlobalStockCollection.Clear();
			_dataSourceStatus = DataSourceStatus.Offline;
			AdjustUI();
		}

		/// <summary>
		/// On success it saves the account, plus the password only when AutoPassword is on
		/// (otherwise blanks it), marks Connected and sets the time less the margin. A result other
		/// than Succeeded or Failed leaves the status as it was. Credentials are cleared in every
		/// case, and the UI is refreshed on the main window.
		/// </summary>
		void IDataSourceHost.CompleteAsyncLogin( AsyncOpResult result , int timestamp , string message ) {
			int margin = VelnonexRoot.FixedPreferences.QuoteTimeMargin;
			if( result==AsyncOpResult.Succeeded ) {
				VelnonexRoot.FixedPreferences.SavedAccount = _lastAccount;
				if( VelnonexRoot.FixedPreferences.AutoPassword )
					VelnonexRoot.FixedPreferences.SavedPassword = _lastPassword;
				else
					VelnonexRoot.FixedPreferences.SavedPassword = "";
			}
			if( result==AsyncOpResult.Succeeded ) {
				_dataSourceStatus = DataSourceStatus.Connected;
				_currentTime.LetInt( timestamp - margin );
				VelnonexRoot.TimeManager.OnExternalMinutelyTick( _currentTime );
				// AfterRegistrationAction runs only on the first successful login.
				if( !_loginAtLeastOnce )
					VelnonexRoot.GlobalStockCollection.AfterRegistrationAction();
				_loginAtLeastOnce = true;
			}
			else if( result==AsyncOpResult.Failed ) {
				BUtil.ShowWarningMessageBox( message );
				_dataSourceStatus = DataSourceStatus.Disconnected;
			}
			_lastPassword = _lastAccount = "";
			VelnonexPlugin.Instance.MainWindow.Invoke( new VoidVoidDelegate( this.AdjustUI ) );
		}

		/// <summary>
		/// Same status rules as login completion, without credential or time handling.
		/// </summary>
		void IDataSourceHost.CompleteResumeStream( AsyncOpResult result , string message ) {
			if( result==AsyncOpResult.Succeeded ) {
				_dataSourceStatus = DataSourceStatus.Connected;
			}
			else if( result==AsyncOpResult.Failed ) {
				BUtil.ShowWarningMessageBox( message );
				_dataSourceStatus = DataSourceStatus.Disconnected;
			}
			VelnonexPlugin.Instance.MainWindow.Invoke( new VoidVoidDelegate( this.AdjustUI ) );
		}

		private void AdjustUI() {
			VelnonexPlugin.Instance.WindowManager.RefreshToolBar();
			VelnonexPlugin.Instance.RefreshStatusBar();
		}
	}
}
