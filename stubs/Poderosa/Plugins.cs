// Stand-in for the Poderosa platform: plug-ins, extension points and adapters (Poderosa.Plugins).
using System;
using System.Collections.Generic;

namespace Poderosa.Plugins {
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginInfoAttribute : Attribute {
        public string ID { get; set; }
        public string Version { get; set; }
        public string Author { get; set; }
        public string Dependencies { get; set; }
    }

    public static class PoderosaPluginEnv {
        public static string MODULE_FILENAME_KEY;
        public static string WINDOW_CAPTION_KEY;
        public static string EXCEPTION_REPORT_URL;
        public static string APPLICATION_VERSION;
        public static string ENVIRONMENT_REGISTRY_PATH;
    }

    public interface IPoderosaPlugin : IAdaptable {
        void InitializePlugin(IPoderosaWorld poderosa);
        void TerminatePlugin();
    }

    public abstract class PluginBase : IPoderosaPlugin {
        private IPoderosaWorld _world;

        public IPoderosaWorld PoderosaWorld {
            get { return _world; }
        }

        public virtual void InitializePlugin(IPoderosaWorld poderosa) {
            _world = poderosa;
        }

        public virtual void TerminatePlugin() {
        }

        public IAdaptable GetAdapter(Type adapter) {
            return _world == null ? (adapter.IsInstanceOfType(this) ? this : null) : _world.AdapterManager.GetAdapter(this, adapter);
        }
    }

    public interface IPoderosaWorld : IAdaptable {
        IPluginManager PluginManager { get; }
        IAdapterManager AdapterManager { get; }
    }

    public interface IPoderosaApplication : IAdaptable {
        void Start();
        bool IsExitingApplication { get; }
        void ExitApplication();
    }

    public interface IPluginManager {
        IExtensionPoint FindExtensionPoint(string id);
        IExtensionPoint CreateExtensionPoint(string id, Type extensionInterface, IPoderosaPlugin owner);
        object FindPlugin(string id, Type adapter);
        void DisablePlugin(string[] ids);
    }

    public interface IExtensionPoint {
        void RegisterExtension(object extension);
        Array GetExtensions();
    }

    public interface IRootExtension {
        void InitializeExtension();
    }

    public interface ICoreServices : IAdaptable {
        Poderosa.Commands.ICommandManager CommandManager { get; }
        Poderosa.Sessions.ISessionManager SessionManager { get; }
        Poderosa.Forms.IWindowManager WindowManager { get; }
        Poderosa.Preferences.IPreferences Preferences { get; }
        IExtensionPoint PreferenceExtensionPoint { get; }
    }

    // the development-support service; this host has none (GetAdapter answers null)
    public interface IPoderosaDevelop {
    }

    public interface IAdapterFactory {
        Type SourceType { get; }
        Type AdapterType { get; }
        IAdaptable GetAdapter(IAdaptable obj);
    }

    public interface IAdapterManager {
        void RegisterFactory(IAdapterFactory factory);
        IAdaptable GetAdapter(IAdaptable obj, Type adapter);
    }

    internal class ExtensionPoint : IExtensionPoint {
        private readonly string _id;
        private readonly Type _interface;
        private readonly List<object> _extensions = new List<object>();
        internal Action<object> Registered; // the host's hook, run after each registration

        public ExtensionPoint(string id, Type extensionInterface) {
            _id = id;
            _interface = extensionInterface;
        }

        public string ID {
            get { return _id; }
        }
        public Type ExtensionInterface {
            get { return _interface; }
        }

        public void RegisterExtension(object extension) {
            if (!_interface.IsInstanceOfType(extension))
                throw new ArgumentException(String.Format("{0} does not implement {1} for the extension point {2}", extension, _interface.FullName, _id));
            _extensions.Add(extension);
            if (Registered != null)
                Registered(extension);
        }

        // an array typed to the point's interface, built anew on every call so that late registrations show up
        public Array GetExtensions() {
            Array result = Array.CreateInstance(_interface, _extensions.Count);
            for (int i = 0; i < _extensions.Count; i++)
                result.SetValue(_extensions[i], i);
            return result;
        }
    }

    internal class AdapterManager : IAdapterManager {
        private readonly List<IAdapterFactory> _factories = new List<IAdapterFactory>();

        public void RegisterFactory(IAdapterFactory factory) {
            _factories.Add(factory);
        }

        public IAdaptable GetAdapter(IAdaptable obj, Type adapter) {
            if (obj == null)
                return null;
            if (adapter.IsInstanceOfType(obj))
                return obj;
            foreach (IAdapterFactory f in _factories) {
                if (f.SourceType.IsInstanceOfType(obj) && adapter.IsAssignableFrom(f.AdapterType)) {
                    IAdaptable r = f.GetAdapter(obj);
                    if (r != null)
                        return r;
                }
                IDualDirectionalAdapterFactory d = f as IDualDirectionalAdapterFactory;
                if (d != null && d.AdapterType.IsInstanceOfType(obj) && adapter.IsAssignableFrom(d.SourceType)) {
                    IAdaptable r = d.GetSource(obj);
                    if (r != null)
                        return r;
                }
            }
            return null;
        }
    }
}

namespace Poderosa {
    public interface IDualDirectionalAdapterFactory : Poderosa.Plugins.IAdapterFactory {
        IAdaptable GetSource(IAdaptable obj);
    }
}
