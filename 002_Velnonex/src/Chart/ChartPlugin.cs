/*
 * Registers the chart features with the host plugin framework and supplies the chart-settings menu
 * and its command. InitializePlugin stores the instance and registers the chart commands. It adds
 * a settings folder to the tool menu, print items to the file menu, option panels and two session
 * factories, then creates the news-settings extension point. The settings folder rebuilds its
 * items from the schema root whenever its children are read. Each item runs a command that opens
 * the indicator editor for one chart schema.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

using Poderosa.Plugins;
using Poderosa.Commands;
using Poderosa;

using Velnonex.Environment;

namespace Velnonex.Chart
{

[PluginInfo(ID="jp.co.dravavan.tactico.chart", Version="1.0.0", Author="Dravavan Technology, Inc.",
  Dependencies="jp.co.dravavan.tactico;org.poderosa.optiondialog")]
public class ChartPlugin : PluginBase
{
	public const string PLUGIN_ID = "jp.co.dravavan.tactico.chart";
    public const string NEWS_SETTINGS_EXTENSION = "jp.co.dravavan.tactico.newsSettingsDialog";

	/// <summary>
	/// Set in InitializePlugin, so Instance returns null until the plugin has been initialised.
	/// </summary>
	private static ChartPlugin _instance;
	private ChartCommands _commands;

	private StaticChartSessionFactory _staticChartSessionFactory;
	private RealTimeChartSessionFactory _realTimeChartSessionFactory;

    private IExtensionPoint _newsSettingsExtensionPoint;

	public override void InitializePlugin(IPoderosaWorld poderosa)
	{
		base.InitializePlugin(poderosa);

		_instance = this;
		
		_commands = new ChartCommands();

		ICoreServices cs = (ICoreServices)poderosa.GetAdapter(typeof(ICoreServices));
		// The print menu items below reuse command objects held by _commands, so it must be
		// created before them.
		_commands.Register(cs.CommandManager);

        PoderosaMenuGroupImpl pmg1 = new PoderosaMenuGroupImpl(new ChartPreferenceDialogMenu());
        poderosa.PluginManager.FindExtensionPoint("org.poderosa.menu.tool").RegisterExtension( pmg1 );

        IPoderosaMenuItem pmi_item1 = new PoderosaMenuItemImpl(_commands.printPreview, "印刷プレビュー(&W)...");
        IPoderosaMenuItem pmi_item2 = new PoderosaMenuItemImpl(_commands.printDirect, "印刷(&P)...");
        PoderosaMenuGroupImpl pmg2 = new PoderosaMenuGroupImpl(new IPoderosaMenu[] { pmi_item1, pmi_item2 });
        poderosa.PluginManager.FindExtensionPoint("org.poderosa.menu.file").RegisterExtension( pmg2 );

		IExtensionPoint op_ep = poderosa.PluginManager.FindExtensionPoint("org.poderosa.optionpanel");
		op_ep.RegisterExtension(new ChartOptionPanelExtension());
		// The ita price option page is registered only in the VelrelorTX edition.
		if(VelnonexVersionInfo.EDITION == VelnonexEditions.VelrelorTX)
			op_ep.RegisterExtension(new ItaPriceOptionPanelExtension());
        op_ep.RegisterExtension(new MouseKBOptionPanelExtension());
        
		_staticChartSessionFactory = new StaticChartSessionFactory();
		_realTimeChartSessionFactory = new RealTimeChartSessionFactory();

		// Both factories are added through the core plugin's Instance, so that plugin must already
		// be initialised; it is listed in Dependencies.
		VelnonexPlugin.Instance.SessionFactoryPoint.RegisterExtension(_staticChartSessionFactory);
		VelnonexPlugin.Instance.SessionFactoryPoint.RegisterExtension(_realTimeChartSessionFactory);

		// Other plugins can register INewsSettingsMenu extensions here; the point is exposed
		// through NewsSettingsExtensionPoint.
		_newsSettingsExtensionPoint = poderosa.PluginManager.CreateExtensionPoint(NEWS_SETTINGS_EXTENSION, typeof(INewsSettingsMenu), this);
		}

	public ChartCommands ChartCommands {
		get {
			return _commands;
		}
	}
	public IVelnonexSessionFactory StaticChartSessionFactory {
		get {
			return _staticChartSessionFactory;
		}
	}
	public IVelnonexSessionFactory RealTimeChartSessionFactory {
		get {
			return _realTimeChartSessionFactory;
		}
	}

	public IExtensionPoint NewsSettingsExtensionPoint {
		get {
			return _newsSettingsExtensionPoint;
		}
	}
	public static ChartPlugin Instance {
		get {
			return _instance;
		}
	}
}
public class ChartPreferenceDialogMenu : IPoderosaMenuFolder {
	/// <summary>
	/// One menu group per chart kind: true lists static chart schemas, false lists real-time ones,
	/// and only the real-time group reports a separator.
	/// </summary>
	private class Group : PoderosaMenuGroupImpl {
		private bool _isStatic;
		public Group(bool isStatic) {
			_isStatic = isStatic;
		}
		public override bool ShowSeparator {
			get {
				return !_isStatic;
			}
		}
		/// <summary>
		/// Marked volatile, and ChildMenus builds a fresh list from the schema root on every read,
		/// so the items follow the current set of schemas.
		/// </summary>
		public override bool IsVolatileContent {
			get {
				return true;
			}
		}
		public override IPoderosaMenu[] ChildMenus {
			get {
				List<IPoderosaMenu> l = new List<IPoderosaMenu>();
				if(_isStatic) {
					foreach(ChartSchema sc in CollectStaticChartSchema())
						l.Add(CreateMenuItem(sc));
				}
				else {
					foreach(ChartSchema sc in CollectRealTimeChartSchema())
						l.Add(CreateMenuItem(sc));
				}
				return l.ToArray();
			}
		}
		/// <summary>
		/// Each item carries the schema's FullID rather than the schema object, and the command
		/// looks the schema up again when run.
		/// </summary>
		private IPoderosaMenu CreateMenuItem(ChartSchema sc) {
			return new PoderosaMenuItemImpl(new ChartPreferenceDialogCommand(sc.FullID), sc.description.ParseMandatoryString());

		} 
		private static List<ChartSchema> CollectStaticChartSchema() {
			List<ChartSchema> l = new List<ChartSchema>();
			VelnonexRoot.SchemaRoot.CollectStaticChartSchema(l);
			return l;
		}
		private static List<ChartSchema> CollectRealTimeChartSchema() {
			List<ChartSchema> l = new List<ChartSchema>();
			VelnonexRoot.SchemaRoot.CollectRealTimeChartSchema(l);
			return l;
		}

		private static char UnitNameToAlphabet(string cn) {
			if(cn == "日") return 'D';
			if(cn == "週") return 'W';
			if(cn == "月") return 'M';
			return ' ';
		}
	}

	private Group _forStatic;
	private Group _forRealtime;

	public ChartPreferenceDialogMenu() {
		_forStatic = new Group(true);
		_forRealtime = new Group(false);
	}
	
	public IPoderosaMenuGroup[] ChildGroups {
		get {
			return new IPoderosaMenuGroup[] { _forStatic, _forRealtime };
		}
	}

    public string Text {
		get {
			return "チャート設定(&C)";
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
public class ChartPreferenceDialogCommand : PoderosaCommandImpl {
	private string _chartSchemaName;

	public ChartPreferenceDialogCommand(string schemaName)  {
		_chartSchemaName = schemaName;
	}
	/// <summary>
	/// Searches static schemas first and falls back to real-time ones, so a FullID found in both
	/// opens the static one. The editor is shown modally and disposed once it closes, and the
	/// result is always Succeeded.
	/// </summary>
	public override CommandResult InternalExecute(ICommandTarget target, params IAdaptable[] args)  {
		ChartSchema sc = VelnonexRoot.SchemaRoot.FindStaticChartSchema(_chartSchemaName);
		if(sc == null) sc = VelnonexRoot.SchemaRoot.FindRealTimeChartSchema(_chartSchemaName);
		MultipleIndicatorEditor mie = new MultipleIndicatorEditor(sc, VelnonexRoot.FixedPreferences.Chart.MultipleIndicatorEditorSettings);
		mie.ShowDialog();
		mie.Dispose();
		return CommandResult.Succeeded;
	}
}
}
