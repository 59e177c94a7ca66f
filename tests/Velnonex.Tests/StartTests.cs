using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Poderosa;
using Poderosa.Boot;
using Poderosa.Plugins;
using Xunit;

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
        // the start as Program.Main makes it: the user data folder under a temporary ApplicationData, holding the
        // stock index (no daily data yet); each form is closed once the program is idle, the main window at the end
        [Fact]
        public void StartInitialisesPluginsInDependencyOrderSkipsDisabledOnesAndOpensTheTacticoWindow()
        {
            VelnonexVersionInfo.Init(VelnonexEditions.WelvoTroPersonal, VelnonexVersionCategory.Regular);
            PoderosaPluginEnv.WINDOW_CAPTION_KEY = "Tactico";
            RecordingPlugin.Initialized.Clear(); // other tests start the program too
            string appData = Path.Combine(Path.GetTempPath(), "velnonex-start-" + Guid.NewGuid().ToString("N"));
            string profile = Path.Combine(appData, VelnonexVersionInfo.USER_DATA_PATH);
            Directory.CreateDirectory(profile);
            File.WriteAllText(Path.Combine(profile, "index.txt"), "date=20260105\n");
            System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            string caption = null;
            List<string> otherForms = new List<string>();
            Exception failure = null;
            IPluginManager pluginManager = null;
            EventHandler closer = null;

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
                    // (Mono shares Application.Idle between threads: the handler is taken off at the end)
                    closer = delegate {
                        if (Application.OpenForms.Count == 0)
                            return;
                        Form f = Application.OpenForms[Application.OpenForms.Count - 1];
                        if (f is Poderosa.Forms.IPoderosaMainWindow) {
                            if (VelnonexRoot.FixedPreferences.FirstLaunch)
                                return; // OnAllWindowsLoaded has not run yet
                            caption = f.Text;
                            VelnonexRoot.FixedPreferences.AskQuit = false;
                        }
                        else
                            otherForms.Add(f.Text);
                        f.Close();
                    };
                    Application.Idle += closer;
                    app.Start();
                }
                catch (Exception ex) {
                    failure = ex;
                }
                Application.Idle -= closer;
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ui.Join(TimeSpan.FromSeconds(60)), "the main window did not close");
            Assert.Null(failure);

            Assert.Equal("Tactico", caption);
            // the first start's data set-up offer only: no boot error, no error message
            Assert.Equal(new string[] { "データの初期化" }, otherForms);
            // the edition's first layout was opened and kept at exit
            Assert.Equal("((Velnonex.Chart.StaticChartSession,A0T,(tactico.daily-default,NK225)))", VelnonexRoot.FixedPreferences.SessionFormat);
            List<string> order = RecordingPlugin.Initialized;
            Assert.True(order.IndexOf("test.first") < order.IndexOf("test.second") && order.IndexOf("test.first") >= 0);
            Assert.DoesNotContain("test.disabled", order);
            Assert.DoesNotContain("test.needsDisabled", order);
            foreach (string id in new string[] { "org.poderosa.core.sessions", "jp.co.dravavan.tactico", "jp.co.dravavan.tactico.chart",
                    "jp.co.dravavan.tactico.screening", "jp.co.dravavan.tactico.autotrading", "welvotro.cyritia" })
                Assert.NotNull(pluginManager.FindPlugin(id, typeof(IPoderosaPlugin)));
            foreach (string id in new string[] { "jp.co.dravavan.tactico.figureBoard", "jp.co.dravavan.tactico.alert", "jp.co.dravavan.tactico.ordering" })
                Assert.Null(pluginManager.FindPlugin(id, typeof(IPoderosaPlugin)));
            Assert.True(File.Exists(Path.Combine(profile, "options.conf")));
        }
    }
}
