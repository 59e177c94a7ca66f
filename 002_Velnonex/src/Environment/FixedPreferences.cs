using System;
using Microsoft.Win32;
using Poderosa.Plugins;
using Poderosa.Preferences;

namespace Velnonex.Environment {
	/// <summary>
	/// The program's fixed options, kept in the preference folder "cyritia.common". Every item is
	/// created in InitializePreference, so the properties are valid only after the supplier has been
	/// registered (RegisterExtension).
	/// </summary>
	public class FixedPreferences : PreferenceSupplierImpl {
		private IBoolPreferenceItem _askQuit;
		private IBoolPreferenceItem _enableWebProxy;
		private IBoolPreferenceItem _openBookMarkWithNewTab;
		private IBoolPreferenceItem _firstLaunch;
		private IStringPreferenceItem _sessionFormat;
		private IStringPreferenceItem _savedAccount;
		private IStringPreferenceItem _savedPassword;
		private IBoolPreferenceItem _autoPassword;
		private IIntPreferenceItem _quoteTimeMargin;
		private IStringPreferenceItem _savedPinCode;
		private IBoolPreferenceItem _autoPinCode;
		private IBoolPreferenceItem _pinCodeVerified;
		private Velnonex.Ordering.OrderingPreferences _ordering = new Velnonex.Ordering.OrderingPreferences();
		private Velnonex.Chart.ChartPreferences _chart = new Velnonex.Chart.ChartPreferences();

		public FixedPreferences() : base("cyritia.common") {
		}

		public void RegisterExtension(IExtensionPoint pt) {
			pt.RegisterExtension(this);
			pt.RegisterExtension(_ordering);
			pt.RegisterExtension(_chart);
		}

		/// <summary>
		/// GeneralOptionPanel edits the first three items by their Index in the folder.
		/// </summary>
		public override void InitializePreference(IPreferenceBuilder builder, IPreferenceFolder folder) {
			_enableWebProxy = builder.DefineBoolValue(folder, "enableWebProxy", false, null);
			_askQuit = builder.DefineBoolValue(folder, "askQuit", true, null);
			_openBookMarkWithNewTab = builder.DefineBoolValue(folder, "openBookmarkWithNewTab", false, null);
			_firstLaunch = builder.DefineBoolValue(folder, "firstLaunch", true, null);
			_sessionFormat = builder.DefineStringValue(folder, "sessionFormat", "", null);
			_savedAccount = builder.DefineStringValue(folder, "savedAccount", "", null);
			_savedPassword = builder.DefineStringValue(folder, "savedPassword", "", null);
			_autoPassword = builder.DefineBoolValue(folder, "autoPassword", false, null);
			// seconds subtracted from the server time
			_quoteTimeMargin = builder.DefineIntValue(folder, "quoteTimeMargin", 0, null);
			_savedPinCode = builder.DefineStringValue(folder, "savedPinCode", "", null);
			_autoPinCode = builder.DefineBoolValue(folder, "autoPinCode", false, null);
			_pinCodeVerified = builder.DefineBoolValue(folder, "pinCodeVerified", false, null);
		}

		public Velnonex.Ordering.OrderingPreferences Ordering {
			get { return _ordering; }
		}
		public Velnonex.Chart.ChartPreferences Chart {
			get { return _chart; }
		}
		public bool AskQuit {
			get { return _askQuit.Value; }
			set { _askQuit.Value = value; }
		}
		public IBoolPreferenceItem AskQuitItem {
			get { return _askQuit; }
		}
		public bool EnableWebProxy {
			get { return _enableWebProxy.Value; }
		}
		public IBoolPreferenceItem EnableWebProxyItem {
			get { return _enableWebProxy; }
		}
		public bool OpenBookMarkWithNewTab {
			get { return _openBookMarkWithNewTab.Value; }
		}
		public IBoolPreferenceItem OpenBookMarkWithNewTabItem {
			get { return _openBookMarkWithNewTab; }
		}
		public bool FirstLaunch {
			get { return _firstLaunch.Value; }
			set { _firstLaunch.Value = value; }
		}
		/// <summary>
		/// The session layout written at shutdown (SessionSerializing format).
		/// </summary>
		public string SessionFormat {
			get { return _sessionFormat.Value; }
			set { _sessionFormat.Value = value; }
		}
		public string SavedAccount {
			get { return _savedAccount.Value; }
			set { _savedAccount.Value = value; }
		}
		public string SavedPassword {
			get { return _savedPassword.Value; }
			set { _savedPassword.Value = value; }
		}
		public bool AutoPassword {
			get { return _autoPassword.Value; }
			set { _autoPassword.Value = value; }
		}
		public int QuoteTimeMargin {
			get { return _quoteTimeMargin.Value; }
		}
		public string SavedPinCode {
			get { return _savedPinCode.Value; }
			set { _savedPinCode.Value = value; }
		}
		public bool AutoPinCode {
			get { return _autoPinCode.Value; }
			set { _autoPinCode.Value = value; }
		}
		public bool PinCodeVerified {
			get { return _pinCodeVerified.Value; }
			set { _pinCodeVerified.Value = value; }
		}

		/// <summary>
		/// Folder of the sound files the ordering options refer to, beside the program.
		/// </summary>
		public string SoundDir {
			get { return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(FixedPreferences).Assembly.Location), "sound"); }
		}

		/// <summary>
		/// The installer leaves a mark under the edition's registry key; it is removed once the
		/// first launch is over.
		/// </summary>
		public void ClearInstallMarkInRegistry() {
			if(String.IsNullOrEmpty(VelnonexVersionInfo.REGISTRY_PATH))
				return;
			using(RegistryKey key = Registry.CurrentUser.OpenSubKey(VelnonexVersionInfo.REGISTRY_PATH, true)) {
				if(key!=null)
					key.DeleteValue("install", false);
			}
		}
	}
}
