using System;
using System.Windows.Forms;
using Poderosa;
using Poderosa.Commands;
using Poderosa.Plugins;
using Poderosa.Preferences;

namespace Velnonex.Alert {
	/// <summary>
	/// Alerts: the drawing settings of the small alert dialog and the alert list command.
	/// </summary>
	[PluginInfo(ID=AlertPlugin.PLUGIN_ID, Version="1.0.0", Author="Dravavan Technology, Inc.", Dependencies="jp.co.dravavan.tactico")]
	public class AlertPlugin : PluginBase {
		public const string PLUGIN_ID = "jp.co.dravavan.tactico.alert";

		private static AlertPlugin _instance;
		private AlertPreference _preference;

		public static AlertPlugin Instance {
			get { return _instance; }
		}

		public override void InitializePlugin(IPoderosaWorld poderosa) {
			base.InitializePlugin(poderosa);
			_instance = this;
			_preference = new AlertPreference();
			ICoreServices cs = (ICoreServices)poderosa.GetAdapter(typeof(ICoreServices));
			cs.PreferenceExtensionPoint.RegisterExtension(_preference);
		}

		public AlertPreference Preference {
			get { return _preference; }
		}

		/// <summary>
		/// Brings every alert still shown to the front.
		/// </summary>
		public CommandResult OpenAlertList(ICommandTarget target) {
			int count = 0;
			foreach(Form f in Application.OpenForms) {
				if(f is SmallAlertDialog) {
					f.Activate();
					count++;
				}
			}
			if(count==0)
				BUtil.ShowInformationMessageBox("表示中のアラートはありません");
			return CommandResult.Succeeded;
		}

		public class AlertPreference : PreferenceSupplierImpl {
			private SmallAlertDrawingSettings _smallAlertDrawingSettings;

			public AlertPreference() : base("cyritia.alert") {
				_smallAlertDrawingSettings = new SmallAlertDrawingSettings("smallAlertDrawing");
			}

			public override void InitializePreference(IPreferenceBuilder builder, IPreferenceFolder folder) {
				_smallAlertDrawingSettings.Define(builder, folder);
			}

			public SmallAlertDrawingSettings SmallAlertDrawingSettings {
				get { return _smallAlertDrawingSettings; }
			}
		}
	}
}
