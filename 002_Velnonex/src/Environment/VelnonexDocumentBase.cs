/*
 * Holds a document's status and status message, starting as Empty with a fixed prompt message.
 * Subclasses set the status directly, and DefaultSubscribeFailed returns it to Empty with a given
 * message.
 */
using System;
using Velnonex.Data;

namespace Velnonex.Environment {
	//ドキュメントの状態とそのメッセージを保持する基底クラス
	public abstract class VelnonexDocumentBase {
		protected VelnonexDocumentStatus _documentStatus;
		protected string _documentStatusMessage;
		protected DataThreadToMainThread _notifyDelegate;

		public VelnonexDocumentBase() {
			_documentStatus = VelnonexDocumentStatus.Empty;
			_documentStatusMessage = "銘柄コードが入力されていません";
		}

		public VelnonexDocumentStatus DocumentStatus {
			get {
				return _documentStatus;
			}
		}
		public string DocumentStatusMessage {
			get {
				return _documentStatusMessage;
			}
			set {
				_documentStatusMessage = value;
			}
		}
		public DataThreadToMainThread NotifyDelegate {
			get {
				return _notifyDelegate;
			}
			set {
				_notifyDelegate = value;
			}
		}

		/// <summary>
		/// Returns the document to its initial Empty state but keeps the failure text for display.
		/// </summary>
		protected void DefaultSubscribeFailed(string message) {
			_documentStatus = VelnonexDocumentStatus.Empty;
			_documentStatusMessage = message;
		}
	}
}
