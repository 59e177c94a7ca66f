// Stand-in for the Poderosa platform: the start (Poderosa.Boot), the application, the world and the plug-in manager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Poderosa.Commands;
using Poderosa.Forms;
using Poderosa.Plugins;
using Poderosa.Preferences;
using Poderosa.Sessions;
using Poderosa.Usability;
using Poderosa.View;

namespace Poderosa.Boot {
    public static class PoderosaStartup {
        // reads "-p <user data folder>"; the UI starts only with Start()
        public static IPoderosaApplication CreatePoderosaApplication(string[] args) {
            string profile = null;
            for (int i = 0; i < args.Length - 1; i++) {
                if (args[i] == "-p")
                    profile = args[i + 1];
            }
            if (profile == null)
                profile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "profile");
            profile = profile.Replace('\\', Path.DirectorySeparatorChar);
            Directory.CreateDirectory(profile);
            return new PoderosaApplication(profile);
        }
    }

    internal class PoderosaApplication : IPoderosaApplication, IPoderosaWorld, ICoreServices {
        public const string CLOSE_ALL_COMMAND_ID = "org.poderosa.core.window.closeall";
        private readonly string _profileHomeDirectory;
        private readonly PluginManager _pluginManager;
        private readonly AdapterManager _adapterManager = new AdapterManager();
        private readonly CommandManager _commandManager = new CommandManager();
        private readonly WindowManager _windowManager = new WindowManager();
        private readonly SessionManager _sessionManager;
        private readonly PreferenceService _preferences;
        private bool _exiting;
        private bool _firstWindowLoaded;
        private bool _shutdownDone;

        public PoderosaApplication(string profileHomeDirectory) {
            _profileHomeDirectory = profileHomeDirectory;
            _sessionManager = new SessionManager(_windowManager);
            _preferences = new PreferenceService(profileHomeDirectory);
            _pluginManager = new PluginManager(this);
            ((ExtensionPoint)_pluginManager.FindExtensionPoint(Poderosa.Boot.PluginManager.PREFERENCE_ID)).Registered = delegate(object supplier) {
                try {
                    _preferences.AddSupplier(supplier);
                }
                catch (Exception ex) {
                    RuntimeUtil.ReportException(ex);
                }
            };
            _commandManager.Register(new GeneralCommandImpl(CLOSE_ALL_COMMAND_ID, "すべてのウィンドウを閉じる", _commandManager.CommandCategories.File,
                delegate(ICommandTarget target) { ExitApplication(); return CommandResult.Succeeded; }));
        }

        public string ProfileHomeDirectory {
            get { return _profileHomeDirectory; }
        }
        public IPluginManager PluginManager {
            get { return _pluginManager; }
        }
        internal PluginManager PluginManagerImpl {
            get { return _pluginManager; }
        }
        public IAdapterManager AdapterManager {
            get { return _adapterManager; }
        }
        public bool IsExitingApplication {
            get { return _exiting; }
        }

        // ---- ICoreServices ----
        public ICommandManager CommandManager {
            get { return _commandManager; }
        }
        public ISessionManager SessionManager {
            get { return _sessionManager; }
        }
        internal SessionManager SessionManagerImpl {
            get { return _sessionManager; }
        }
        public IWindowManager WindowManager {
            get { return _windowManager; }
        }
        internal WindowManager WindowManagerImpl {
            get { return _windowManager; }
        }
        public IPreferences Preferences {
            get { return _preferences; }
        }
        public IExtensionPoint PreferenceExtensionPoint {
            get { return _pluginManager.FindExtensionPoint(Poderosa.Boot.PluginManager.PREFERENCE_ID); }
        }

        public IAdaptable GetAdapter(Type adapter) {
            return _adapterManager.GetAdapter(this, adapter);
        }

        public void Start() {
            _pluginManager.InitializePlugins();
            foreach (IRootExtension root in _pluginManager.FindExtensionPoint(Poderosa.Boot.PluginManager.ROOT_EXTENSION_ID).GetExtensions())
                Call(delegate { root.InitializeExtension(); });
            RegisterHostMenus();
            _commandManager.ResetToDefault();

            MainWindowForm w = new MainWindowForm(this);
            _windowManager.Windows.Add(w);
            _windowManager.SetActive(w);
            w.Load += delegate { OnWindowLoaded(w); };
            w.Shown += delegate { OnWindowShown(w); };
            w.FormClosing += delegate(object sender, FormClosingEventArgs e) { OnWindowClosing(w, e); };
            // the loop ends here: Mono's own quit, posted to the main form's handle as it goes, may be lost
            w.FormClosed += delegate { _windowManager.Windows.Remove(w); Application.ExitThread(); };
            Application.Run(w);

            _exiting = true;
            _sessionManager.TerminateAll();
            _pluginManager.TerminatePlugins();
            _preferences.Flush();
        }

        public void ExitApplication() {
            foreach (MainWindowForm w in _windowManager.Windows.ToArray())
                w.Close();
        }

        private IMainWindowEventHandler[] Handlers {
            get { return (IMainWindowEventHandler[])_pluginManager.FindExtensionPoint(Poderosa.Boot.PluginManager.MAIN_WINDOW_EVENT_ID).GetExtensions(); }
        }

        private void OnWindowLoaded(MainWindowForm w) {
            bool first = !_firstWindowLoaded;
            _firstWindowLoaded = true;
            foreach (IMainWindowEventHandler h in Handlers) {
                if (first)
                    Call(delegate { h.OnFirstMainWindowLoaded(w); });
                Call(delegate { h.OnMainWindowLoaded(w); });
            }
        }

        private void OnWindowShown(MainWindowForm w) {
            w.RebuildMenus();
            w.RefreshToolBar();
            foreach (IMainWindowEventHandler h in Handlers)
                Call(delegate { h.OnAllWindowsLoaded(); });
            w.RebuildMenus();       // groups registered while loading
            w.RefreshToolBar();
        }

        // closing the last window shuts the application down, unless a handler cancels it
        private void OnWindowClosing(MainWindowForm w, FormClosingEventArgs e) {
            if (_shutdownDone || _windowManager.Windows.Count > 1)
                return;
            foreach (IMainWindowEventHandler h in Handlers) {
                bool cancel = false;
                Call(delegate { cancel = h.AskCancelClosingLastWindow(w); });
                if (cancel) {
                    e.Cancel = true;
                    return;
                }
            }
            _exiting = true;
            foreach (IMainWindowEventHandler h in Handlers)
                Call(delegate { h.OnStartShutdown(); });
            foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) {
                if (!(f is MainWindowForm))
                    Call(delegate { f.Close(); });
            }
            foreach (IMainWindowEventHandler h in Handlers) {
                Call(delegate { h.OnMainWindowUnloaded(w); });
                Call(delegate { h.OnLastMainWindowUnloaded(w); });
            }
            _sessionManager.TerminateAll();
            _shutdownDone = true;
        }

        // the host's own menu entries: exit at the end of the file menu, the open documents in the window menu
        private void RegisterHostMenus() {
            _pluginManager.FindExtensionPoint("org.poderosa.menu.file").RegisterExtension(
                new PoderosaMenuGroupImpl(new PoderosaMenuItemImpl(_commandManager.Find(CLOSE_ALL_COMMAND_ID), "終了(&X)")));
            _pluginManager.FindExtensionPoint("org.poderosa.menu.window").RegisterExtension(new DocumentMenuGroup(this));
        }

        private class DocumentMenuGroup : PoderosaMenuGroupImpl {
            private readonly PoderosaApplication _app;
            public DocumentMenuGroup(PoderosaApplication app) {
                _app = app;
            }
            public override bool IsVolatileContent {
                get { return true; }
            }
            public override IPoderosaMenu[] ChildMenus {
                get {
                    List<IPoderosaMenu> l = new List<IPoderosaMenu>();
                    IPoderosaMainWindow w = _app.WindowManager.ActiveWindow;
                    l.Add(new PoderosaMenuItemImpl(new PoderosaCommandImpl(
                        delegate(ICommandTarget t) { _app.SessionManager.CloseDocument(w.DocumentTabFeature.ActiveDocument); return CommandResult.Succeeded; },
                        delegate(ICommandTarget t) { return w != null && w.DocumentTabFeature.ActiveDocument != null; }), "閉じる(&C)"));
                    if (w != null) {
                        foreach (IPoderosaDocument d in w.DocumentTabFeature.Documents)
                            l.Add(new DocumentItem(_app, d));
                    }
                    return l.ToArray();
                }
            }
        }

        private class DocumentItem : PoderosaMenuItemImpl {
            private readonly IPoderosaDocument _document;
            public DocumentItem(PoderosaApplication app, IPoderosaDocument d)
                : base(new PoderosaCommandImpl(delegate(ICommandTarget t) { app.SessionManager.ActivateDocument(d, ActivateReason.UserOperation); return CommandResult.Succeeded; }), d.Caption) {
                _document = d;
            }
            public override bool IsChecked(ICommandTarget target) {
                IPoderosaMainWindow w = target as IPoderosaMainWindow;
                return w != null && w.DocumentTabFeature.ActiveDocument == _document;
            }
        }

        internal static void Call(Action a) {
            try {
                a();
            }
            catch (Exception ex) {
                RuntimeUtil.ReportException(ex);
            }
        }
    }

    internal class PluginManager : IPluginManager {
        public const string ROOT_EXTENSION_ID = "org.poderosa.root";
        public const string MAIN_WINDOW_EVENT_ID = "org.poderosa.core.window.mainWindowEventHandler";
        public const string TOOLBAR_ID = "org.poderosa.core.window.toolbar";
        public const string VIEW_FACTORY_ID = "org.poderosa.core.window.viewFactory";
        public const string MAIN_WINDOW_CONTENT_ID = "org.poderosa.core.window.mainWindowContent";
        public const string OPTION_PANEL_ID = "org.poderosa.optionpanel";
        public const string PREFERENCE_ID = "org.poderosa.core.preferences";

        private class Entry {
            public PluginInfoAttribute Info;
            public Type Type;
            public IPoderosaPlugin Instance;
        }

        private readonly IPoderosaWorld _world;
        private readonly Dictionary<string, IExtensionPoint> _points = new Dictionary<string, IExtensionPoint>();
        private readonly HashSet<string> _disabled = new HashSet<string>();
        private readonly Dictionary<string, Entry> _plugins = new Dictionary<string, Entry>();
        private readonly List<Entry> _initialized = new List<Entry>();

        public PluginManager(IPoderosaWorld world) {
            _world = world;
            // the host's points exist before any plug-in is initialised
            CreateExtensionPoint(ROOT_EXTENSION_ID, typeof(IRootExtension), null);
            CreateExtensionPoint(MAIN_WINDOW_EVENT_ID, typeof(IMainWindowEventHandler), null);
            CreateExtensionPoint(TOOLBAR_ID, typeof(IToolBarComponent), null);
            CreateExtensionPoint(VIEW_FACTORY_ID, typeof(IViewFactory), null);
            CreateExtensionPoint(MAIN_WINDOW_CONTENT_ID, typeof(IViewManagerFactory), null).RegisterExtension(new ViewManagerFactory());
            CreateExtensionPoint(OPTION_PANEL_ID, typeof(IOptionPanelExtension), null);
            CreateExtensionPoint(PREFERENCE_ID, typeof(IPreferenceSupplier), null);
            for (int i = 0; i < Poderosa.Forms.WindowManager.MENUS.GetLength(0); i++)
                CreateExtensionPoint(Poderosa.Forms.WindowManager.MENUS[i, 0], typeof(IPoderosaMenuGroup), null);
        }

        public IExtensionPoint FindExtensionPoint(string id) {
            IExtensionPoint p;
            return _points.TryGetValue(id, out p) ? p : null;
        }

        public IExtensionPoint CreateExtensionPoint(string id, Type extensionInterface, IPoderosaPlugin owner) {
            if (_points.ContainsKey(id))
                throw new ArgumentException("The extension point " + id + " already exists");
            ExtensionPoint p = new ExtensionPoint(id, extensionInterface);
            _points.Add(id, p);
            return p;
        }

        public object FindPlugin(string id, Type adapter) {
            Entry e;
            if (!_plugins.TryGetValue(id, out e) || e.Instance == null)
                return null;
            return e.Instance.GetAdapter(adapter);
        }

        // unknown IDs are ignored
        public void DisablePlugin(string[] ids) {
            foreach (string id in ids)
                _disabled.Add(id);
        }

        // every [PluginInfo] class of the program's assemblies and of this one, disabled ones dropped,
        // ordered by Dependencies; a plug-in whose dependency is missing or dropped is dropped too
        public void InitializePlugins() {
            foreach (Type t in PluginTypes()) {
                PluginInfoAttribute info = (PluginInfoAttribute)t.GetCustomAttributes(typeof(PluginInfoAttribute), false)[0];
                if (info.ID == null || _disabled.Contains(info.ID) || _plugins.ContainsKey(info.ID))
                    continue;
                _plugins.Add(info.ID, new Entry { Info = info, Type = t });
            }

            List<Entry> order = new List<Entry>();
            Dictionary<string, bool> state = new Dictionary<string, bool>(); // false: visiting, true: usable
            foreach (Entry e in _plugins.Values.ToList())
                Visit(e, order, state);

            foreach (Entry e in order) {
                try {
                    e.Instance = (IPoderosaPlugin)Activator.CreateInstance(e.Type, true);
                    _initialized.Add(e);
                    e.Instance.InitializePlugin(_world);
                }
                catch (Exception ex) {
                    RuntimeUtil.ReportException(ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex);
                }
            }
        }

        private bool Visit(Entry e, List<Entry> order, Dictionary<string, bool> state) {
            bool done;
            if (state.TryGetValue(e.Info.ID, out done))
                return done;
            state[e.Info.ID] = false;
            foreach (string dep in Dependencies(e.Info)) {
                Entry d;
                if (!_plugins.TryGetValue(dep, out d) || !Visit(d, order, state)) {
                    _plugins.Remove(e.Info.ID);
                    return false;
                }
            }
            state[e.Info.ID] = true;
            order.Add(e);
            return true;
        }

        private static IEnumerable<string> Dependencies(PluginInfoAttribute info) {
            if (String.IsNullOrEmpty(info.Dependencies))
                return new string[0];
            return info.Dependencies.Split(';').Select(s => s.Trim()).Where(s => s.Length > 0);
        }

        private static IEnumerable<Type> PluginTypes() {
            Assembly own = typeof(PluginManager).Assembly;
            List<Assembly> assemblies = new List<Assembly> { own };
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry != null && entry != own)
                assemblies.Add(entry);
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
                if (!assemblies.Contains(a) && !a.IsDynamic && a.GetReferencedAssemblies().Any(n => n.Name == own.GetName().Name))
                    assemblies.Add(a);
            }
            foreach (Assembly a in assemblies) {
                Type[] types;
                try {
                    types = a.GetTypes();
                }
                catch (ReflectionTypeLoadException ex) {
                    types = ex.Types.Where(t => t != null).ToArray();
                }
                foreach (Type t in types) {
                    if (!t.IsAbstract && typeof(IPoderosaPlugin).IsAssignableFrom(t) && t.IsDefined(typeof(PluginInfoAttribute), false))
                        yield return t;
                }
            }
        }

        public void TerminatePlugins() {
            for (int i = _initialized.Count - 1; i >= 0; i--) {
                IPoderosaPlugin p = _initialized[i].Instance;
                PoderosaApplication.Call(delegate { p.TerminatePlugin(); });
            }
            _initialized.Clear();
        }
    }
}
