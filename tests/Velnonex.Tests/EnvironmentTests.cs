using System;
using System.IO;
using Poderosa.Boot;
using Poderosa.Plugins;
using Velnonex.Environment;
using Xunit;

namespace Velnonex.Tests
{
    public class EnvironmentTests
    {
        // as VelnonexPlugin.InitializePlugin: VelnonexRoot made anew (a new FixedPreferences), which is registered at the
        // preference point of a store on the user data folder
        private static ICoreServices OpenPreferenceStore(string profile)
        {
            VelnonexEnvironmentParam param = new VelnonexEnvironmentParam();
            param.SetupForUnitTest();
            VelnonexRoot.Init(param);
            ICoreServices cs = (ICoreServices)PoderosaStartup.CreatePoderosaApplication(new string[] { "-p", profile }).GetAdapter(typeof(ICoreServices));
            VelnonexRoot.FixedPreferences.RegisterExtension(cs.PreferenceExtensionPoint);
            return cs;
        }

        // the values are written to options.conf in the user data folder and read back by a new store on the same folder
        [Fact]
        public void FixedPreferencesValuesSurviveARestartOfThePreferenceStore()
        {
            string profile = Path.Combine(Path.GetTempPath(), "velnonex-env-" + Guid.NewGuid().ToString("N"));
            System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", profile);
            VelnonexVersionInfo.Init(VelnonexEditions.WelvoTroPersonal, VelnonexVersionCategory.Regular);
            ICoreServices cs = OpenPreferenceStore(profile);
            FixedPreferences prefs = VelnonexRoot.FixedPreferences;
            Assert.True(prefs.FirstLaunch);
            Assert.True(prefs.AskQuit);
            prefs.FirstLaunch = false;
            prefs.AskQuit = false;
            prefs.SessionFormat = "((Velnonex.Chart.StaticChartSession,A0T,(tactico.daily-default,NK225)))";
            prefs.SavedAccount = "user01";
            cs.Preferences.Flush();

            ICoreServices restarted = OpenPreferenceStore(profile);
            FixedPreferences read = VelnonexRoot.FixedPreferences;
            Assert.NotSame(prefs, read);
            Assert.False(read.FirstLaunch);
            Assert.False(read.AskQuit);
            Assert.Equal("((Velnonex.Chart.StaticChartSession,A0T,(tactico.daily-default,NK225)))", read.SessionFormat);
            Assert.Equal("user01", read.SavedAccount);
            Assert.False(read.EnableWebProxy);
            Assert.Same(read.AskQuitItem, restarted.Preferences.FindPreferenceFolder("cyritia.common").ChildAt(read.AskQuitItem.Index));
        }
    }
}
