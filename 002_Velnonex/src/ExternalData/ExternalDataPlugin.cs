/*
 * Collects external data providers through an extension point, wraps each in a host, and drives
 * those hosts through the main window lifecycle. Hosts are built and loaded from the app file when
 * the first main window loads, and saved when the last one unloads. ResetAll and DailyUpdate
 * forward work to every host and report exceptions instead of letting them escape. A static
 * instance gives the status dialog access to the host list.
 */
using System;
using System.Collections.Generic;

using Poderosa;
using Poderosa.Plugins;
using Poderosa.Forms;
using Poderosa.Commands;

using Velnonex.Values;

namespace Velnonex.ExternalData {

	[PluginInfo(
		ID = ExternalDataPlugin.PLUGIN_ID,
		Version = "1.0.0",
		Author = "Dravavan Technology, Inc.",
		Dependencies = "jp.co.dravavan.tactico"
	)]
	public class ExternalDataPlugin : PluginBase, IMainWindowEventHandler, IExternalDataManager {
		public const string PLUGIN_ID = "jp.co.dravavan.tactico.externalData";
		private static ExternalDataPlugin _instance;
		private IExtensionPoint _externalDataDailyDataProvider;
		private ICoreServices _coreServices;
		private ExternalDataCommands _commands;
		private List<ExternalDataHostBase> _providerHosts;

		public override void InitializePlugin(IPoderosaWorld poderosa) {
			base.InitializePlugin(poderosa);
			_instance = this;
			ICoreServices cs = (ICoreServices)poderosa.GetAdapter(typeof(ICoreServices));
            _coreServices = cs;
			ICommandCategory dialogs = cs.CommandManager.CommandCategories.Dialogs;
			// Providers registered at this point are read only in OnFirstMainWindowLoaded.
			_externalDataDailyDataProvider = poderosa.PluginManager.CreateExtensionPoint("tactico.externalData.providers", typeof(IExternalDataProvider), this);
			poderosa.PluginManager.FindExtensionPoint("org.poderosa.core.window.mainWindowEventHandler").RegisterExtension(this);
			_commands = new ExternalDataCommands();
			_commands.Init(cs, poderosa.PluginManager.FindExtensionPoint("org.poderosa.menu.tool"));
		}
		public static ExternalDataPlugin Instance {
			get { return _instance; }
		}
		public ICommandManager CommandManager {
			get { return _coreServices.CommandManager; }
		}
		public override void TerminatePlugin() {
			base.TerminatePlugin();
		}
		/// <summary>
		/// Null until the first main window has loaded.
		/// </summary>
		public List<ExternalDataHostBase> ProviderHosts {
			get { return _providerHosts; }
		}
		/**
         * このメソッドはメインウィンドウが最初に初期化された時に呼び出される。
		 */
		public void OnFirstMainWindowLoaded(IPoderosaMainWindow window) {
			_providerHosts = new List<ExternalDataHostBase>();
			// An exception stops the loop; hosts added before it stay in the list.
			try {
				foreach (IExternalDataProvider provider in _externalDataDailyDataProvider.GetExtensions()) {
					ExternalDataHostBase host;
					// Providers keyed by number of days get a date-only host; every other key type
					// gets the date-and-stock host.
					if (provider.KeyType == ExternalDataKeyType.NumberOfDays) 
						host = new DateBasedExternalDataHost(provider);
					else
						host = new DateAndStockBasedExternalDataHost(provider);
					// Each host is initialized before its saved data is loaded and before it is
					// added to the list.
					host.Initialize();
					host.LoadFromAppFile();
					_providerHosts.Add(host);
				}
			}
			catch (Exception ex) {
				RuntimeUtil.ReportException(ex);
			}
		}

		/**
		 * このメソッドはメインウィンドウが最後にアンロードされた時に呼び出される。
		 */
		public void OnLastMainWindowUnloaded(IPoderosaMainWindow window) {
			foreach (ExternalDataHostBase host in _providerHosts) {
				host.SaveToAppFile();
			}
		}
		public void OnStartShutdown() {
		}

		public void OnAllWindowsLoaded() {
		}
		public delegate void NotifyLoadStatusDelegate(ExternalDataHostBase dh, string msg);
		private NotifyLoadStatusDelegate _notifier;
		/// <summary>
		/// The notifier is kept only for the duration of the reset so that hosts can report
		/// progress through NotifyLoadStatus; it is cleared afterwards, even when a host throws.
		/// </summary>
		public void ResetAll(NotifyLoadStatusDelegate notifier) {
			try {
				_notifier = notifier;
				// Today's date as an int is passed to every host.
				int tradingDate = BDate.DateTimeToInt(System.DateTime.Now);
				foreach (ExternalDataHostBase host in _providerHosts) {
					host.ResetAll(tradingDate);
				}
			}
			catch (Exception ex) {
				RuntimeUtil.ReportException(ex);
			}
			_notifier = null;
		}
		public void NotifyLoadStatus(ExternalDataHostBase dh, string msg) {
			if (_notifier != null) _notifier(dh, msg);
		}
		public void OnMainWindowLoaded(IPoderosaMainWindow window) {
		}

		public void OnMainWindowUnloaded(IPoderosaMainWindow window) {
		}

		public bool AskCancelClosingLastWindow(IPoderosaMainWindow window) {
			return false;
		}
		/// <summary>
		/// Passes the first and last entries of dates as the range; an empty array throws, and that
		/// exception is caught and reported like any host failure.
		/// </summary>
		public void DailyUpdate(int[] dates) {
			try {
				foreach (ExternalDataHostBase host in _providerHosts) {
					host.DailyUpdate(dates[0], dates[dates.Length - 1]);
				}
			}
			catch (Exception ex) {
				RuntimeUtil.ReportException(ex);
			}
		}
	}
}
