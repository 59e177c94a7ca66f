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

            // the program's user data folder (ApplicationData) goes to a temporary folder too
            System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", profile);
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
                    // each time the program is idle, the topmost form is closed (the first start's data set-up offer,
                    // then the main window, without the quit question)
                    Application.Idle += delegate {
                        if (Application.OpenForms.Count == 0)
                            return;
                        Form f = Application.OpenForms[Application.OpenForms.Count - 1];
                        var fld = f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        System.Console.Error.WriteLine("DBG " + Application.OpenForms.Count + " " + f.GetType() + " " + f.Text + " " + f.Visible + " " + (fld == null ? "" : fld.GetValue(f)));
                        if (f is Poderosa.Forms.IPoderosaMainWindow) {
                            if (VelnonexRoot.FixedPreferences.FirstLaunch)
                                return; // the start has not reached its end yet
                            caption = f.Text;
                            VelnonexRoot.FixedPreferences.AskQuit = false;
                        }
                        f.Close();
                    };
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
            foreach (string id in new string[] { "org.poderosa.core.sessions", "jp.co.dravavan.tactico", "jp.co.dravavan.tactico.chart",
                    "jp.co.dravavan.tactico.screening", "jp.co.dravavan.tactico.autotrading", "welvotro.cyritia" })
                Assert.NotNull(pluginManager.FindPlugin(id, typeof(IPoderosaPlugin)));
            foreach (string id in new string[] { "jp.co.dravavan.tactico.figureBoard", "jp.co.dravavan.tactico.alert", "jp.co.dravavan.tactico.ordering" })
                Assert.Null(pluginManager.FindPlugin(id, typeof(IPoderosaPlugin)));
            Assert.True(Directory.Exists(profile));
        }
    }
}
