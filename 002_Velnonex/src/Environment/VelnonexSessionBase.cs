using System;
using System.Drawing;
using System.Text;
using Poderosa;
using Poderosa.Sessions;
using Velnonex.Forms;

namespace Velnonex.Environment {
	/// <summary>
	/// Base of every Velnonex session: one document shown through one VelnonexViewContent. The
	/// subclass sets _caption and _icon and calls InitContent in its constructor.
	/// </summary>
	public abstract class VelnonexSessionBase : ISession {
		protected string _caption;
		protected Image _icon;
		private VelnonexViewContent _content;
		private IPoderosaDocument _document;
		private ISessionHost _host;

		protected void InitContent(VelnonexViewContent content, IPoderosaDocument document) {
			_content = content;
			_document = document;
		}

		public IPoderosaDocument IPoderosaDocument {
			get {
				return _document;
			}
		}
		public VelnonexViewContent VelnonexViewContent {
			get {
				return _content;
			}
		}
		public ISessionHost SessionHost {
			get {
				return _host;
			}
		}
		public virtual string Caption {
			get {
				return _caption;
			}
		}
		public virtual Image Icon {
			get {
				return _icon;
			}
		}

		public virtual void InternalStart(ISessionHost host) {
			_host = host;
			host.RegisterDocument(_document);
		}
		public virtual void InternalTerminate() {
			_content.Dispose();
		}
		public virtual void InternalAttachView(IPoderosaDocument document, IPoderosaView view) {
			((VelnonexViewFactory.View)view).AttachContent(_content);
		}
		public virtual void InternalDetachView(IPoderosaDocument document, IPoderosaView view) {
			((VelnonexViewFactory.View)view).DetachContent();
		}

		/// <summary>
		/// Writes what the session's factory needs to make this session again (SessionSerializing).
		/// </summary>
		public virtual void FormatSessionArgument(StringBuilder bld) {
		}
		/// <summary>
		/// Called by the ReloadPreference command for every session after preferences changed.
		/// </summary>
		public virtual void ReloadPreference(IAdaptable arg) {
		}

		public IAdaptable GetAdapter(Type adapter) {
			return BUtil.DefaultGetAdapter(this, adapter);
		}
	}
}
