/*
 * Keeps a document status and a list of callbacks, and runs the callbacks on the UI thread.
 * Adding, removing and snapshotting listeners lock on the host object. The generic subclass stores
 * a value together with the status.
 */
using System.Collections.Generic;

using Velnonex.Environment;

namespace Velnonex.Data {
	//DocumentStatusは自動更新されない

	public abstract class AsyncLoadDataSourceObjectHost {
		protected VelnonexDocumentStatus _status;
		protected List<DataThreadToMainThread> _listeners;

		public AsyncLoadDataSourceObjectHost() {
			_listeners = new List<DataThreadToMainThread>();
			_status = VelnonexDocumentStatus.Empty;
		}

		public VelnonexDocumentStatus DocumentStatus { get { return _status; } }

		public void AddListener( DataThreadToMainThread d ) {
			lock( this ) {
				_listeners.Add( d );
			}
		}
		public void RemoveListener( DataThreadToMainThread d ) {
			lock( this ) {
				_listeners.Remove( d );
			}
		}

		/// <summary>
		/// Copies the list under the lock and calls the copies outside it, so a callback may add or
		/// remove listeners while this runs.
		/// </summary>
		public void CallEventDelegates() {
			DataThreadToMainThread[] d;
			lock( this ) {
				d = _listeners.ToArray();
			}
			if( d.Length > 0 ) {
				// Off the main thread, each callback is run synchronously through Control.Invoke
				// on the main window, so this call blocks until each one returns.
				bool async_delegate = !BUtil.IsExecutingInMainThread;
				System.Windows.Forms.Control mainthread = async_delegate ? VelnonexPlugin.Instance.MainWindow : null;
				foreach( DataThreadToMainThread t in d ) {
					if( async_delegate )
						mainthread.Invoke( t );
					else
						t();
				}
			}
		}
	}

	public class AsyncLoadingDataSourceObjectHostT<T> : AsyncLoadDataSourceObjectHost
		where T:class {

		T _value;

		public AsyncLoadingDataSourceObjectHostT() {
			_value = null;
		}

		public T Value { get { return _value; } }

		/// <summary>
		/// Fires only when the new value is non-null or the status changed; setting null with Empty
		/// while already Empty fires nothing.
		/// </summary>
		public void InternalSetValueAndStatus( T value , VelnonexDocumentStatus status ) {
			VelnonexDocumentStatus oldstatus = _status;
			_value = value;
			_status = status;
			//Emptyの起動時に2度発火するのを防ぐ
			if( _value!=null || oldstatus!=_status )
				CallEventDelegates();
		}
	}
}
