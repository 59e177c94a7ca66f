using System;
using System.Windows.Forms;
using Poderosa;
using Poderosa.Forms;
using Poderosa.Sessions;
using Poderosa.View;
using Sansa.Runtime;
using Velnonex.Forms;

namespace Velnonex.Environment {
	/// <summary>
	/// Makes the panes of the main window. A pane shows the view content of the document attached
	/// to it and passes its events to that content.
	/// </summary>
	public class VelnonexViewFactory : IViewFactory {
		public IPoderosaView CreateNew(IPoderosaForm parent) {
			return new View();
		}

		public IAdaptable GetAdapter(Type adapter) {
			return BUtil.DefaultGetAdapter(this, adapter);
		}

		public class View : VelnonexDefaultControl, IPoderosaView, ITimerDownstream {
			private VelnonexViewContent _content;
			private IntTimer _tickTimer;

			public View() {
				SetStyle(ControlStyles.Selectable, true);
			}

			public VelnonexViewContent Content {
				get {
					return _content;
				}
			}

			public void AttachContent(VelnonexViewContent content) {
				if(_content!=null)
					DetachContent();
				_content = content;
				content.Attach(this);
				// The Sansa timer drives OnBeforeSansaTick while a content is shown.
				if(VelnonexPlugin.Instance!=null) {
					VelnonexPlugin.Instance.SansaPlatform.AssureStart();
					if(_tickTimer==null)
						_tickTimer = new IntTimer(VelnonexPlugin.Instance.SansaPlatform, this);
					_tickTimer.Initialize();
				}
				Invalidate();
			}
			public void DetachContent() {
				if(_tickTimer!=null)
					_tickTimer.Abort();
				if(_content!=null)
					_content.Detach();
				_content = null;
				Invalidate();
			}

			public Control AsControl() {
				return this;
			}
			public IAdaptable GetAdapter(Type adapter) {
				return BUtil.DefaultGetAdapter(this, adapter);
			}

			#region ITimerDownstream
			public void oninitialize() {
				_tickTimer.reset(0, 1, 0, 1, 1, true);
			}
			public void onstart() {
			}
			public void onend() {
			}
			public void ontick() {
				if(_content!=null)
					_content.OnBeforeSansaTick();
			}
			#endregion

			#region events passed to the content
			protected override bool IsInputKey(Keys keyData) {
				switch(keyData & Keys.KeyCode) {
					case Keys.Up: case Keys.Down: case Keys.Left: case Keys.Right:
					case Keys.PageUp: case Keys.PageDown: case Keys.Home: case Keys.End:
						return true;
				}
				return base.IsInputKey(keyData);
			}
			protected override void OnPaint(PaintEventArgs e) {
				base.OnPaint(e);
				if(_content!=null) _content.OnPaint(e);
			}
			protected override void OnResize(EventArgs e) {
				base.OnResize(e);
				if(_content!=null) _content.OnResize();
			}
			protected override void OnGotFocus(EventArgs e) {
				base.OnGotFocus(e);
				if(_content!=null) _content.OnGotFocus();
			}
			protected override void OnMouseDown(MouseEventArgs e) {
				Focus();
				base.OnMouseDown(e);
				if(_content!=null) _content.OnMouseDown(e);
			}
			protected override void OnMouseUp(MouseEventArgs e) {
				base.OnMouseUp(e);
				if(_content!=null) _content.OnMouseUp(e);
			}
			protected override void OnMouseMove(MouseEventArgs e) {
				base.OnMouseMove(e);
				if(_content!=null) _content.OnMouseMove(e);
			}
			protected override void OnMouseLeave(EventArgs e) {
				base.OnMouseLeave(e);
				if(_content!=null) _content.OnMouseLeave();
			}
			protected override void OnDoubleClick(EventArgs e) {
				base.OnDoubleClick(e);
				if(_content!=null) _content.OnDoubleClick();
			}
			protected override void OnKeyDown(KeyEventArgs e) {
				base.OnKeyDown(e);
				if(_content!=null) _content.OnKeyDown(e);
			}
			protected override void OnMouseWheel(MouseEventArgs e) {
				base.OnMouseWheel(e);
				if(_content!=null) _content.OnMouseWheel(e);
			}
			#endregion
		}
	}
}
