/*
 * An abstract view content that hosts one VelnonexListView, filling the container, and acts as its
 * drawing and mouse client. The list view is created lazily on the first Attach, and subclasses
 * configure it in InitializeListView. While the container's split mark is visible, a mouse move
 * undocks the list view and shrinks it. This leaves a mark-sized margin on both sides, top and
 * bottom or left and right. When the mark state changes to hidden, NotifySplitMarkStateChanged
 * docks the list view to fill again.
 */
using System.Drawing;
using Velnonex;
using System.Windows.Forms;
using Poderosa.UI;
using VelnonexListView = Velnonex.Forms.VelnonexListView;

namespace Velnonex.Forms {
	//cslint: no-unused-variables
	public abstract class ViewContentHostingListView : VelnonexViewContent, VelnonexListView.IVelnonexListViewClient {
		protected VelnonexListView _listView;
		private static int traceCount = 0;

		protected abstract void InitializeListView();

		public override void Dispose() {
			if (_listView != null)
				_listView.Dispose();
			base.Dispose();
		}
		public override void Attach(VelnonexDefaultControl parent) {
			_container = parent;
			// The list view is created once. Later Attach calls add the same instance again.
			if (_listView == null) CreateListControl();
			parent.Controls.Add(_listView);
		}
		public override void Detach() {
			// Removes every control from the container, not only the list view.
			_container.Controls.Clear();
			_container = null;
		}

		private void CreateListControl() {
			_listView = new VelnonexListView(this);
			_listView.Dock = DockStyle.Fill;
			// Reads _container, which Attach sets just before calling this.
			_listView.BackColor = _container.BackColor;
			// Runs after the list view exists, with Dock and BackColor already set.
			InitializeListView();
		}

		/// <summary>
		/// Painting and resizing are left to the hosted list view. These overrides do nothing.
		/// </summary>
		public override void OnPaint(PaintEventArgs args) {
		}

		public override void OnResize() {
		}
		public override void ManualResize() {
		}


		#region IVelnonexListViewClient member
		public virtual void DrawColumnHeader(Graphics g, Rectangle r, ColumnHeader header) { }
		public virtual void DrawItemBackground(Graphics g, Rectangle r, ListViewItem item) { }
		public virtual void DrawItemBody(Graphics g, Rectangle r, int[] lefts, ListViewItem item) { }

		public virtual void OnMouseMoveInListView(MouseEventArgs e) {
			SplitMarkSupport sms = _container.SplitMark;
			// The move is forwarded to the container's mouse handling before any split handling.
			_container.MouseHandlerManager.BypassMouseMove(e);

			//リストビューが表示されている状態で、マウスがその上に降りてきた場合、このメソッドが呼ばれる
			//スプリットモード発動のためにはこの位置の取得は必須
			if (sms.IsSplitMarkVisible) {
				_container.SuspendLayout();
				SplitMarkSupport.AssureMarkSizeChecked(_container);

				// Below means a vertical split. Example: for a 400x300 client and a top/bottom
				// mark height of 10, the list view goes to (0,10) at a size of 400x280. Otherwise
				// it is offset right and its width loses twice the left/right mark width.
				bool dirV = sms.CurrentMarkState == SplitMarkSupport.MarkState.Below;
				_listView.Dock = DockStyle.None;
				_listView.Location = dirV ? new Point(0, SplitMarkSupport.MarkSizeTopBottom.Height) : new Point(SplitMarkSupport.MarkSizeLeftRight.Width, 0);
				Size sz = _container.ClientSize;

				if (dirV) sz.Height -= SplitMarkSupport.MarkSizeTopBottom.Height * 2;
				else sz.Width -= SplitMarkSupport.MarkSizeLeftRight.Width * 2;
				_listView.Size = sz;
				_container.ResumeLayout();
			}
		}
		public virtual void OnMouseEnterToListView(System.EventArgs e) {
			//リストビューの上にマウスが移った時には、分割モードを解除する
			if (_container.SplitMark.IsSplitMarkVisible)
				_container.SplitMark.ClearMark();
		}
		#endregion

		public override void NotifySplitMarkStateChanged() {
			SplitMarkSupport sms = _container.SplitMark;
			// Restores the list view only when the mark is hidden and the list view is still
			// undocked.
			if (!sms.IsSplitMarkVisible && _listView.Dock == DockStyle.None)
				//はみださせていたリストビューを復帰させる処理 画面上は分からないが、_listView.Dockはなんらかの値になっている
				ClearSplitMark();
		}
		/// <summary>
		/// Location and size are reset before Dock returns to Fill, with layout suspended across
		/// the three changes.
		/// </summary>
		private void ClearSplitMark() {
			_container.SuspendLayout();
			_listView.Location = new Point(0, 0);
			_listView.Size = _container.ClientSize;
			_listView.Dock = DockStyle.Fill;
			_container.ResumeLayout();
		}


	}

}
