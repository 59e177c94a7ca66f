using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Poderosa;
using Poderosa.Commands;
using Poderosa.Forms;
using Velnonex.Environment;

namespace Velnonex.Forms {
	/// <summary>
	/// Toolbar button that drops down the schemas its collector gathers from the loaded extension
	/// kits, each under its description; choosing one runs the command made for it. The list is
	/// gathered again each time the menu opens. With requiresConnection the button is enabled only
	/// while the data source is connected.
	/// </summary>
	public class DropDownExtensionKitItemToolBarElement : IToolBarDropDownButton {
		public delegate IPoderosaCommand CommandConstructorDelegate(ExtensionKitItem item);

		private VelnonexToolBar.CollectorDelegate _collector;
		private CommandConstructorDelegate _commandConstructor;
		private string _text;
		private Image _icon;
		private bool _requiresConnection;

		public DropDownExtensionKitItemToolBarElement(VelnonexToolBar.CollectorDelegate collector, CommandConstructorDelegate commandConstructor, string text, int iconIndex, bool requiresConnection) {
			_collector = collector;
			_commandConstructor = commandConstructor;
			_text = text;
			_icon = VelnonexRoot.CommonIcons.LargeSessions.GetBitmap(iconIndex);
			_requiresConnection = requiresConnection;
		}

		public Image Icon {
			get {
				return _icon;
			}
		}
		public string Text {
			get {
				return _text;
			}
		}
		public string ToolTipText {
			get {
				return _text;
			}
		}
		public bool IsEnabled(ICommandTarget target) {
			return !_requiresConnection || VelnonexRoot.DataSourceHost.IsConnected;
		}

		public IPoderosaMenuGroup[] MenuGroups {
			get {
				ArrayList items = new ArrayList();
				_collector(items);
				List<IPoderosaMenu> menus = new List<IPoderosaMenu>();
				foreach(ExtensionKitItem item in items)
					menus.Add(new PoderosaMenuItemImpl(_commandConstructor(item), item.description.ParseOptionalString(item.FullID)));
				return new IPoderosaMenuGroup[] { new PoderosaMenuGroupImpl(menus.ToArray(), false) };
			}
		}

		public IAdaptable GetAdapter(Type adapter) {
			return BUtil.DefaultGetAdapter(this, adapter);
		}
	}
}
