/*
 * Registers the realtime rate board with the host application. On initialization it stores the
 * singleton, creates the open command, adds the toolbar item and option page for most editions,
 * and then registers the preference supplier and itself as the session factory. Sessions and the
 * option panel reach the preferences through the static Instance, so this initialization must
 * happen before any board is created.
 */
using System;

using Poderosa;
using Poderosa.Plugins;
using Poderosa.Preferences;
using Poderosa.Commands;
using Poderosa.Forms;
using Poderosa.Sessions;

using Velnonex.Environment;
using Velnonex.Chart;
using Velnonex.Chart.Extension;

namespace Velnonex.FigureBoard {
	[PluginInfo(ID=PLUGIN_ID, Version="1.0.0", Author="Dravavan Technology, Inc.", Dependencies="jp.co.dravavan.tactico.chart")]
	public class FXFigureBoardPlugin : PluginBase, IVelnonexSessionFactory {
		public const string PLUGIN_ID = "jp.co.dravavan.tactico.FXFigureBoard";

		private static FXFigureBoardPlugin _instance;

		private IPoderosaCommand _openSession;
		private FXFigureBoardPreference _preference;

		public override void InitializePlugin(IPoderosaWorld poderosa) {
			base.InitializePlugin(poderosa);
			// Set first because FXFigureBoardSession and the option panel read Preferences through
			// Instance.
			_instance = this;

			_openSession = new OpenSessionCommand();

			// The toolbar entry and option page are left out for the WelvoTroPersonal edition.
			// Preferences and the session factory below are registered in every edition.
			if (VelnonexVersionInfo.EDITION!=VelnonexEditions.WelvoTroPersonal) {
				PoderosaMenuGroupImpl gr = new PoderosaMenuGroupImpl(new IPoderosaMenu[]{new PoderosaMenuItemImpl(_openSession, "リアルタイムレート")}, true);
				poderosa.PluginManager.FindExtensionPoint("velnonex.toolbar.table").RegisterExtension(gr);
				IExtensionPoint ep = poderosa.PluginManager.FindExtensionPoint("org.poderosa.optionpanel");
				ep.RegisterExtension(new FXFBOptionPanelExtension());
			}

			_preference = new FXFigureBoardPreference();
			ICoreServices cs = (ICoreServices)poderosa.GetAdapter(typeof(ICoreServices));
			cs.PreferenceExtensionPoint.RegisterExtension(_preference);

			//セッションファクトリを登録
			VelnonexPlugin.Instance.SessionFactoryPoint.RegisterExtension(this);
		}

		public static FXFigureBoardPlugin Instance {
			get {
				return _instance;
			}
		}

		public FXFigureBoardPreference Preferences {
			get {
				return _preference;
			}
		}

		public IPoderosaCommand OpenFXFigureBoardCommand {
			get {
				return _openSession;
			}
		}

		//  SessionFactory "jp.co.dravavan.tactico.FXFigureBoard" 

		public string SessionClassName {
			get {
				// The full type name of the session class, which the session factory exposes as
				// its class name.
				return typeof(FXFigureBoardSession).FullName;
			}
		}


		/// <summary>
		/// The argument is ignored, and FormatSessionArgument writes nothing, so every board is
		/// created the same way.
		/// </summary>
		public VelnonexSessionBase CreateSession(string arg) {
			return new FXFigureBoardSession();
		}

		private class OpenSessionCommand : PoderosaCommandImpl {
			public OpenSessionCommand() {
			}

			/// <summary>
			/// If any open session is a board, brings it to the front, so this command never opens
			/// a second board while one exists. Otherwise it starts a new board in the main
			/// window's candidate view and activates it.
			/// </summary>
			public override CommandResult InternalExecute(ICommandTarget target, params IAdaptable[] args) {

				IPoderosaMainWindow mainwin = (IPoderosaMainWindow)target.GetAdapter(typeof(IPoderosaMainWindow));
				// Falls back to the active window when the command target cannot supply one.
				if (mainwin==null)
					mainwin =VelnonexPlugin.Instance.ActivePoderosaWindow;

				ISessionManager smgr = VelnonexPlugin.Instance.SessionManager;
				//表示中のドキュメントがあればそれをアクティブにする
				foreach (ISession s in smgr.AllSessions) {
					FXFigureBoardSession ses = s as FXFigureBoardSession;
					if (ses!=null) {
						smgr.ActivateDocument(ses.IPoderosaDocument,ActivateReason.InternalAction);
						return CommandResult.Succeeded;
					}
				}

				//なければ開く
				FXFigureBoardSession s2 = new FXFigureBoardSession();
				smgr.StartNewSession(s2, mainwin.ViewManager.GetCandidateViewForNewDocument());
				smgr.ActivateDocument(s2.IPoderosaDocument, ActivateReason.InternalAction);
				return CommandResult.Succeeded;
			}

		}
	}
}
