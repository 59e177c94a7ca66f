// Stand-in for the Poderosa platform: the start (Poderosa.Boot), the application, the world and the plug-in manager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Poderosa.Plugins;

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

    internal class PoderosaApplication : IPoderosaApplication, IPoderosaWorld {
        private readonly string _profileHomeDirectory;
        private readonly PluginManager _pluginManager;
        private readonly AdapterManager _adapterManager = new AdapterManager();
        private bool _exiting;
        private Form _mainForm;

        public PoderosaApplication(string profileHomeDirectory) {
            _profileHomeDirectory = profileHomeDirectory;
            _pluginManager = new PluginManager(this);
        }

        public string ProfileHomeDirectory {
            get { return _profileHomeDirectory; }
        }
        public IPluginManager PluginManager {
            get { return _pluginManager; }
        }
        public IAdapterManager AdapterManager {
            get { return _adapterManager; }
        }
        public bool IsExitingApplication {
            get { return _exiting; }
        }

        public IAdaptable GetAdapter(Type adapter) {
            return _adapterManager.GetAdapter(this, adapter);
        }

        public void Start() {
            _pluginManager.InitializePlugins();
            foreach (IRootExtension root in _pluginManager.FindExtensionPoint(Poderosa.Boot.PluginManager.ROOT_EXTENSION_ID).GetExtensions())
                root.InitializeExtension();

            _mainForm = new Form();
            _mainForm.Text = PoderosaPluginEnv.WINDOW_CAPTION_KEY;
            _mainForm.FormClosed += delegate { _exiting = true; };
            Application.Run(_mainForm);
            _exiting = true;
            _pluginManager.TerminatePlugins();
        }

        public void ExitApplication() {
            _exiting = true;
            if (_mainForm != null)
                _mainForm.Close();
        }
    }

    internal class PluginManager : IPluginManager {
        public const string ROOT_EXTENSION_ID = "org.poderosa.root";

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
            CreateExtensionPoint(ROOT_EXTENSION_ID, typeof(IRootExtension), null);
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
                e.Instance = (IPoderosaPlugin)Activator.CreateInstance(e.Type, true);
                e.Instance.InitializePlugin(_world);
                _initialized.Add(e);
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
            for (int i = _initialized.Count - 1; i >= 0; i--)
                _initialized[i].Instance.TerminatePlugin();
            _initialized.Clear();
        }
    }
}
