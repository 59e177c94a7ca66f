/*
 * A Tool-menu folder with a fixed caption that is always enabled and never checked. Its submenu
 * groups are the extensions registered on the extension point it was built with.
 */
using System;
using Poderosa;
using Poderosa.Plugins;
using Poderosa.Boot;
using Poderosa.Commands;
using Poderosa.Forms;
using Poderosa.Util;

namespace Velnonex.Environment
{
	public class AdvancedToolMenuFolder : IPoderosaMenuFolder {
		
		private IExtensionPoint _advancedTool;

		public AdvancedToolMenuFolder(IExtensionPoint advanced) {
			_advancedTool = advanced;
		}

		public IPoderosaMenuGroup[] ChildGroups {
			get {
				// The groups are read from the extension point on every access and are not cached
				// here.
				return (IPoderosaMenuGroup[])_advancedTool.GetExtensions();
			}
		}

		public string Text {
			get {
				return "高度な機能(&A)";
			}
		}

		public bool IsEnabled(ICommandTarget target) {
			return true;
		}

		public bool IsChecked(ICommandTarget target) {
			return false;
		}
		
		public IAdaptable GetAdapter(Type adapter) {
			return BUtil.DefaultGetAdapter(this, adapter);
		}
			
	}
}
