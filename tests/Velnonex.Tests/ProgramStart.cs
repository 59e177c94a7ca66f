using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Poderosa;
using Poderosa.Boot;
using Poderosa.Forms;
using Poderosa.Plugins;
using Xunit;

// the start and several tests set the program's static root (VelnonexRoot); they run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Velnonex.Tests
{
    // the start as Program.Main makes it, on a UI thread of its own, with temporary user data folders and some plug-ins
    // disabled; what the start shows before it ends (the first launch's data set-up offer, the list of start errors) is
    // closed as it appears, then ready runs once on the UI thread with the main window, which is closed afterwards
    // without the quit question. Returns the -p folder; a failure of the start or of ready is thrown again here.
    static class ProgramStart
    {
        public static string Run(string name, string[] disabledPlugins, Action<IPoderosaWorld, Form> ready)
        {
            VelnonexVersionInfo.Init(VelnonexEditions.WelvoTroPersonal, VelnonexVersionCategory.Regular);
            PoderosaPluginEnv.WINDOW_CAPTION_KEY = "Tactico";
            string profile = Path.Combine(Path.GetTempPath(), "velnonex-" + name + "-" + Guid.NewGuid().ToString("N"));
            // the program's user data folder (ApplicationData) goes to the temporary folder too
            System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", profile);
            Exception failure = null;
            bool readyRun = false;

            Thread ui = new Thread(delegate() {
                try {
                    IPoderosaApplication app = PoderosaStartup.CreatePoderosaApplication(new string[] { "-p", profile });
                    IPoderosaWorld world = (IPoderosaWorld)app.GetAdapter(typeof(IPoderosaWorld));
                    world.PluginManager.DisablePlugin(disabledPlugins);
                    bool readyDone = false;
                    EventHandler closer = delegate {
                        if (Application.OpenForms.Count == 0 || (readyRun && !readyDone))
                            return; // nothing to close, or ready is running and closes what it shows itself
                        Form f = Application.OpenForms[Application.OpenForms.Count - 1];
                        if (f is IPoderosaMainWindow && !readyRun) {
                            if (VelnonexRoot.FixedPreferences.FirstLaunch)
                                return; // the start has not reached its end yet
                            readyRun = true;
                            try {
                                ready(world, f);
                            }
                            catch (Exception ex) {
                                failure = ex;
                            }
                            readyDone = true;
                            VelnonexRoot.FixedPreferences.AskQuit = false;
                        }
                        f.Close();
                    };
                    Application.Idle += closer;
                    try {
                        app.Start();
                    }
                    finally {
                        Application.Idle -= closer;
                    }
                }
                catch (Exception ex) {
                    failure = failure ?? ex;
                }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ui.Join(TimeSpan.FromSeconds(90)), "the main window did not close");
            if (failure != null)
                ExceptionDispatchInfo.Capture(failure).Throw();
            Assert.True(readyRun, "the start did not reach its main window");
            return profile;
        }
    }
}
