/*
 * Plugin entry point for ordering, declared as depending on the chart plugin. InitializePlugin
 * publishes the singleton, builds OrderingCommands (which registers the commands), and registers
 * the toolbar and two option panels at the host's extension points. The toolbar only reads
 * Instance.Commands later, when its elements are first requested. Icons are loaded lazily into one
 * static list.
 */
using System;
using Poderosa;
using Poderosa.Plugins;
using Poderosa.Commands;
using Poderosa.Forms;
using Velnonex.Common;

namespace Velnonex.Ordering {
	[PluginInfo(
		ID = PLUGIN_ID,
		Version = "1.0.0",
		Author = "Dravavan Technology, Inc.",
		Dependencies = "jp.co.dravavan.tactico.chart"
	)]

	public class OrderingPlugin : PluginBase {
		public const string PLUGIN_ID = "jp.co.dravavan.tactico.ordering";
		private static OrderingPlugin _instance;
		private OrderingToolBar _toolBar;
		private OrderingCommands _commands;
		private ICommandManager _commandManager;
		private static IconList _orderingIcons;

		public static OrderingPlugin Instance {
			get {
				return _instance;
			}
		}

		override public void InitializePlugin(IPoderosaWorld poderosa) {
			base.InitializePlugin(poderosa);
			// Instance stays null until this line runs, so OrderingPlugin.Instance must not be
			// used before the host initializes the plugin.
			_instance = this;

			ICoreServices cs = (ICoreServices)poderosa.GetAdapter(typeof(ICoreServices));
			_commandManager = cs.CommandManager;
			_commands = new OrderingCommands(_commandManager);
			
			_toolBar = new OrderingToolBar();
			poderosa.PluginManager.FindExtensionPoint("org.poderosa.core.window.toolbar").RegisterExtension(_toolBar);
			
			IExtensionPoint ep = poderosa.PluginManager.FindExtensionPoint("org.poderosa.optionpanel");
			ep.RegisterExtension(new OrderingOptionPanelExtension());
			ep.RegisterExtension(new Velnonex.Ordering.Sec.OrderingAndPoisitionOptionPanelExtension());
		}
		
		public OrderingCommands Commands {
			get {
				return _commands;
			}
		}

		/// <summary>
		/// The icon list is created on first access and then shared by all callers, as 32×32
		/// images.
		/// </summary>
		public static IconList OrderingIcons {
			get {
				if (_orderingIcons == null)
					_orderingIcons = new IconList("Velnonex.Ordering.Icons", "Ordering", 32, 32);
				return _orderingIcons;
			}
		}
	}
}
