using System;
using Poderosa;
using Velnonex.Forms;

namespace Velnonex.Environment {
	/// <summary>
	/// Adapts a pane (VelnonexViewFactory.View) to the view content it shows, and a view content
	/// back to the pane that shows it.
	/// </summary>
	public class PaneBridgeAdapter : IDualDirectionalAdapterFactory {
		public Type SourceType {
			get {
				return typeof(VelnonexViewFactory.View);
			}
		}
		public Type AdapterType {
			get {
				return typeof(VelnonexViewContent);
			}
		}
		public IAdaptable GetAdapter(IAdaptable obj) {
			return ((VelnonexViewFactory.View)obj).Content;
		}
		public IAdaptable GetSource(IAdaptable obj) {
			return ((VelnonexViewContent)obj).ContainerControl as VelnonexViewFactory.View;
		}
	}
}
