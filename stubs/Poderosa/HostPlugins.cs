// Stand-in for the Poderosa platform: the plug-ins the host provides itself.
using System;
using Poderosa.Plugins;

namespace Poderosa.Sessions {
    [PluginInfo(ID = SessionManagerPlugin.PLUGIN_ID, Version = "1.0", Author = "stand-in")]
    internal class SessionManagerPlugin : PluginBase {
        public const string PLUGIN_ID = "org.poderosa.core.sessions";
    }
}

namespace Poderosa.Usability {
    [PluginInfo(ID = OptionDialogPlugin.PLUGIN_ID, Version = "1.0", Author = "stand-in", Dependencies = "org.poderosa.core.sessions")]
    internal class OptionDialogPlugin : PluginBase {
        public const string PLUGIN_ID = "org.poderosa.optiondialog";
    }
}
