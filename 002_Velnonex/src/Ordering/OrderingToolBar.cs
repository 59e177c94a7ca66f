/*
 * Adds three ordering buttons to the main toolbar, each bound to a command from OrderingCommands.
 * The array is built on first read of ToolBarElements, after OrderingPlugin.InitializePlugin has
 * created the commands.
 */
using System;
using System.Drawing;
using Poderosa;
using Poderosa.Forms;
using Velnonex.Forms;
using Velnonex.Environment;

namespace Velnonex.Ordering {
	public class OrderingToolBar : IToolBarComponent {

		IToolBarElement[] _elements;

		private void CreateElements() {
			OrderingCommands cmds = OrderingPlugin.Instance.Commands;
			// The button order comes from the array positions: position list, order entry, order
			// list.
			_elements = new IToolBarElement[3];
			_elements[0] = new DialogToolBarElement("ポジション照会", 8, cmds.OpenPositionListForm);
			_elements[1] = new DialogToolBarElement("発注", 6, cmds.OpenOrderForm);
			_elements[2] = new DialogToolBarElement("注文照会", 7, cmds.OpenOrderListForm);
		}

		#region IToolBarComponent
		public IToolBarElement[] ToolBarElements {
			get {
				if (_elements == null)
					CreateElements();
				return _elements;
			}
		}
		public Size BarImageSize {
			get {
				return new Size(24, 24);
			}
		}
		#endregion


		#region IAdaptable
		public IAdaptable GetAdapter(Type adapter) {
			return BUtil.DefaultGetAdapter(this, adapter);
		}
		#endregion
	}
}
