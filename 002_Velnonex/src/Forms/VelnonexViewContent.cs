using System;
using System.Drawing;
using System.Windows.Forms;
using Poderosa;
using Poderosa.Commands;
using Poderosa.Forms;
using Poderosa.Sessions;
using Velnonex.Drawing;
using Velnonex.Environment;

namespace Velnonex.Forms {
	/// <summary>
	/// The body of a session's tab. It is shown in a VelnonexDefaultControl (the pane made by
	/// VelnonexViewFactory), which passes its paint, size, key and mouse events to the On* members.
	/// _container is null while the content is not shown.
	/// </summary>
	public abstract class VelnonexViewContent : ICommandTarget {
		protected VelnonexDefaultControl _container;
		protected WaitingMark _waitingMark;
		protected VoidVoidDelegate _invalidateMark;

		protected VelnonexViewContent() {
			_waitingMark = new WaitingMark();
			_invalidateMark = new VoidVoidDelegate(InvalidateWaitingMark);
		}

		public abstract IPoderosaDocument IPoderosaDocument { get; }

		public VelnonexDefaultControl ContainerControl {
			get {
				return _container;
			}
		}

		public virtual void Attach(VelnonexDefaultControl parent) {
			_container = parent;
		}
		public virtual void Detach() {
			_container = null;
		}
		public virtual void Dispose() {
		}

		/// <summary>
		/// Called for every shown Velnonex session when the active document changes.
		/// </summary>
		public virtual void AdjustActiveDocumentStatus(bool active) {
		}
		public virtual void NotifySplitMarkStateChanged() {
		}
		public virtual Rectangle SplitMarkDisplayRect {
			get {
				return _container.ClientRectangle;
			}
		}

		#region events passed from the container
		public virtual void OnPaint(PaintEventArgs args) {
		}
		public virtual void DoLayout() {
		}
		public virtual void OnResize() {
		}
		public virtual void ManualResize() {
		}
		public virtual void OnGotFocus() {
		}
		/// <summary>
		/// Called on every tick of the Sansa root timer while the content is shown.
		/// </summary>
		public virtual void OnBeforeSansaTick() {
		}
		public virtual void OnMouseDown(MouseEventArgs args) {
		}
		public virtual void OnMouseUp(MouseEventArgs args) {
		}
		public virtual void OnMouseMove(MouseEventArgs args) {
		}
		public virtual void OnMouseLeave() {
		}
		public virtual void OnDoubleClick() {
		}
		public virtual void OnKeyDown(KeyEventArgs args) {
		}
		public virtual void OnMouseWheel(MouseEventArgs args) {
		}
		#endregion

		/// <summary>
		/// Activates the next (or previous) tab of the window that shows the session, wrapping
		/// around at the ends.
		/// </summary>
		protected void SwitchTab(VelnonexSessionBase session, bool next) {
			IPoderosaMainWindow w = VelnonexPlugin.Instance.ActivePoderosaWindow;
			if(w==null)
				return;
			IPoderosaDocument[] docs = w.DocumentTabFeature.Documents;
			int i = Array.IndexOf(docs, session.IPoderosaDocument);
			if(docs.Length<2 || i<0)
				return;
			i = (i + (next? 1 : docs.Length-1)) % docs.Length;
			VelnonexPlugin.Instance.SessionManager.ActivateDocument(docs[i], ActivateReason.UserOperation);
		}

		private void InvalidateWaitingMark() {
			if(_container==null)
				return;
			int d = _waitingMark.Radius * 2;
			_container.Invalidate(DrawingUtil.CenterPointToRect(DrawingUtil.RectCenterPoint(_container.ClientRectangle), d, d));
		}

		public IAdaptable GetAdapter(Type adapter) {
			return BUtil.DefaultGetAdapter(this, adapter);
		}
	}
}
