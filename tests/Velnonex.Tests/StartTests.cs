using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Poderosa;
using Poderosa.Boot;
using Poderosa.Plugins;
using Xunit;

// the start and several tests set the program's static root (VelnonexRoot); they run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Velnonex.Tests
{
    // plug-ins of the test assembly, found by the same discovery as the program's own
    [PluginInfo(ID = "test.second", Dependencies = "test.first")]
    public class SecondTestPlugin : RecordingPlugin { }

    [PluginInfo(ID = "test.first", Dependencies = "org.poderosa.core.sessions")]
    public class FirstTestPlugin : RecordingPlugin { }

    [PluginInfo(ID = "test.needsDisabled", Dependencies = "test.disabled")]
    public class NeedsDisabledTestPlugin : RecordingPlugin { }

    [PluginInfo(ID = "test.disabled")]
    public class DisabledTestPlugin : RecordingPlugin { }

    public abstract class RecordingPlugin : PluginBase
    {
        public static readonly List<string> Initialized = new List<string>();

        public override void InitializePlugin(IPoderosaWorld poderosa)
        {
            base.InitializePlugin(poderosa);
            Initialized.Add(((PluginInfoAttribute)Attribute.GetCustomAttribute(GetType(), typeof(PluginInfoAttribute))).ID);
        }
    }

    public class StartTests
    {
        // the start as Program.Main makes it, with a temporary user data folder; the window is closed once it is idle
        [Fact]
        public void StartInitialisesPluginsInDependencyOrderSkipsDisabledOnesAndOpensTheTacticoWindow()
        {
            VelnonexVersionInfo.Init(VelnonexEditions.WelvoTroPersonal, VelnonexVersionCategory.Regular);
            PoderosaPluginEnv.WINDOW_CAPTION_KEY = "Tactico";
            string profile = Path.Combine(Path.GetTempPath(), "velnonex-start-" + Guid.NewGuid().ToString("N"));
            string caption = null;
            Exception failure = null;
            IPluginManager pluginManager = null;

            Thread ui = new Thread(delegate() {
                try {
                    IPoderosaApplication app = PoderosaStartup.CreatePoderosaApplication(new string[] { "-p", profile });
                    pluginManager = ((IPoderosaWorld)app.GetAdapter(typeof(IPoderosaWorld))).PluginManager;
                    pluginManager.DisablePlugin(new string[] {
                        "zenmelio.tactico",
                        "jp.co.dravavan.tactico.figureBoard",
                        "jp.co.dravavan.tactico.alert",
                        "jp.co.dravavan.tactico.ordering",
                        "test.disabled"});
                    EventHandler close = null;
                    close = delegate {
                        if (Application.OpenForms.Count == 0)
                            return;
                        Application.Idle -= close;
                        caption = Application.OpenForms[0].Text;
                        Application.OpenForms[0].Close();
                    };
                    Application.Idle += close;
                    app.Start();
                }
                catch (Exception ex) {
                    failure = ex;
                }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ui.Join(TimeSpan.FromSeconds(60)), "the main window did not close");
            Assert.Null(failure);

            Assert.Equal("Tactico", caption);
            List<string> order = RecordingPlugin.Initialized;
            Assert.True(order.IndexOf("test.first") < order.IndexOf("test.second") && order.IndexOf("test.first") >= 0);
            Assert.DoesNotContain("test.disabled", order);
            Assert.DoesNotContain("test.needsDisabled", order);
            Assert.NotNull(pluginManager.FindPlugin("org.poderosa.core.sessions", typeof(IPoderosaPlugin)));
            Assert.Null(pluginManager.FindPlugin("jp.co.dravavan.tactico.figureBoard", typeof(IPoderosaPlugin)));
            Assert.True(Directory.Exists(profile));
        }
    }
}
