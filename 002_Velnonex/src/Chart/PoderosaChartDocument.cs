using System;
using System.Drawing;

using Poderosa;
using Poderosa.Sessions;

using Velnonex.Environment;

namespace Velnonex.Chart {
	/// <summary>
	/// The Poderosa document (tab) of a Velnonex session. Caption and icon are the session's, read
	/// each time the host refreshes the tab.
	/// </summary>
	public class PoderosaChartDocument : IPoderosaDocument {
		private VelnonexSessionBase _session;

		public PoderosaChartDocument(VelnonexSessionBase session) {
			_session = session;
		}

		public ISession OwnerSession {
			get { return _session; }
		}
		public string Caption {
			get { return _session.Caption; }
		}
		public Image Icon {
			get { return _session.Icon; }
		}

		public IAdaptable GetAdapter(Type adapter) {
			return BUtil.DefaultGetAdapter(this, adapter);
		}
	}
}
