/*
 * Runs the start-up procedures, then finishes start-up once all windows exist. Run starts every
 * boot procedure with this object as the stock-list sink and a shared loading log. Later,
 * AllWindowsLoaded joins each procedure, shows any logged errors, checks the data source and
 * restores sessions.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Poderosa;
using Poderosa.Forms;
using Poderosa.Plugins;
using Poderosa.Sessions;
using Velnonex.Screening;
using Velnonex.Data;
using Velnonex.Forms;
using Velnonex.Chart;
using Velnonex.Usability;

namespace Velnonex.Environment {
	public class BootProcedureServer : IStockListConstructor, IAdaptable {
		private VelnonexLoadingLog _loadingLog;
		private List<IVelnonexBootProcedure> _procedures;
		public BootProcedureServer() {
			_procedures = new List<IVelnonexBootProcedure>();
			// Requires VelnonexPlugin.Instance to be set already.
			_loadingLog = new VelnonexLoadingLog(VelnonexPlugin.Instance.PoderosaWorld);
		}

		public IVelnonexLoadingLog LoadingLog {get {return _loadingLog;}}

		public void Run(IExtensionPoint procs) {
			// The built-in extension kit loader always runs first, ahead of the procedures that
			// other plugins register.
			_procedures.Add(new ExtensionFileLoader()); //デフォルトで追加
			_procedures.AddRange((IVelnonexBootProcedure[])procs.GetExtensions());

			foreach(IVelnonexBootProcedure p in _procedures) {
				p.RunBootProcedure(this, _loadingLog);
			}
		}

		public void AllWindowsLoaded() {
			// The first main window owns the error dialog and gets the status icon, so at least
			// one main window must exist.
			IPoderosaMainWindow w = (IPoderosaMainWindow)VelnonexPlugin.Instance.WindowManager.MainWindows[0];
			VelnonexRoot.UIError.AttachToApplication(); 
			
			IExtensionPoint ep = VelnonexPlugin.Instance.PoderosaWorld.PluginManager.FindExtensionPoint("org.poderosa.optionpanel");
			ep.RegisterExtension(new GeneralOptionPanelExtension());			
							
			// Joins run in the order Run started the procedures, and all of them finish before the
			// log is checked below.
			foreach(IVelnonexBootProcedure p in _procedures) {
				p.Join();
			}
			
			if(VelnonexVersionInfo.EDITION== VelnonexEditions.HatchukunTX)
				w.StatusBar.SetStatusIcon(VelnonexRoot.CommonIcons.SmallCommandButtons.GetBitmap(CommonSmallCommandButton.NoRecording)); //Join後に
			
			if(VelnonexRoot.EnvironmentParam.USE_DEMONSTRATION_STOCKS) {
				DemonstrationStocks.CreateAndStartRandomFeed();
			}

			// Errors from every procedure, including extension kit files that failed to load, are
			// shown together in one modal dialog.
			if(_loadingLog.HasError) {
				SimpleLogViewer dlg = new SimpleLogViewer();
				dlg.Text = String.Format("{0} - 起動エラー", VelnonexVersionInfo.APPLICATION_CAPTION);
				dlg.SetMultiLineText(_loadingLog.GetMessagesAsStringArray());
				dlg.ShowDialog(w.AsForm());
				dlg.Dispose();

				//ログのクリアはしない
			}

			VelnonexPlugin.Instance.CommandManager.CurrentKeyBinds.ResetToDefault();

			//データプロバイダ
			if(VelnonexRoot.DataSourceHost.ExternalEnvironment!=null)
				VelnonexRoot.DataSourceHost.CheckDataSource();
			
			// If the application is already exiting, no sessions are restored and the first-launch
			// flag and install mark are left as they were.
			if( ! VelnonexPlugin.Instance.PoderosaApplication.IsExitingApplication ) {
				VelnonexRoot.Bookmark.AssureLateBind();
				
				if(BRuntimeOpts.RESTORE_SESSIONS) {	
					// On a first launch in an edition other than the two below, param stays empty.
					// On later launches it is the layout that VelnonexPlugin.OnStartShutdown saved
					// on the previous exit.
					string param = "";			
					if(VelnonexRoot.FixedPreferences.FirstLaunch) {
						if(VelnonexVersionInfo.IsCentralRennemexGroup)
							param = "((Velnonex.Chart.StaticChartSession,A0T,(central-rennemex.daily-default,USDJPY)),(Velnonex.FigureBoard.FXFigureBoardSession,A1T,()))";
						else if(VelnonexVersionInfo.EDITION == VelnonexEditions.WelvoTroPersonal)
							param = "((Velnonex.Chart.StaticChartSession,A0T,(tactico.daily-default,NK225)))";
					}
					else
						param = VelnonexRoot.FixedPreferences.SessionFormat;
						
					SessionSerializing.RestoreSessions(param);
				}
			
				VelnonexRoot.FixedPreferences.FirstLaunch = false;
				VelnonexRoot.FixedPreferences.ClearInstallMarkInRegistry();
			}
		}

		#region IStockListConstructor
		public void AddStock(AbstractStockProfile stock) {
			VelnonexRoot.GlobalStockCollection.Add(stock);
		}
		#endregion

		public IAdaptable GetAdapter(Type adapter) {
			return BUtil.DefaultGetAdapter(this, adapter);
		}
	}
}
