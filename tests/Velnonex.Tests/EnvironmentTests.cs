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
        private static ICoreServices OpenPreferenceStore(string profile)
        {
            return (ICoreServices)PoderosaStartup.CreatePoderosaApplication(new string[] { "-p", profile }).GetAdapter(typeof(ICoreServices));
        }

        // the values are written to options.conf in the user data folder and read back by a new store on the same folder
        [Fact]
        public void FixedPreferencesValuesSurviveARestartOfThePreferenceStore()
        {
            string profile = Path.Combine(Path.GetTempPath(), "velnonex-env-" + Guid.NewGuid().ToString("N"));
            ICoreServices cs = OpenPreferenceStore(profile);
            FixedPreferences prefs = new FixedPreferences();
            prefs.RegisterExtension(cs.PreferenceExtensionPoint);
            Assert.True(prefs.FirstLaunch);
            Assert.True(prefs.AskQuit);
            prefs.FirstLaunch = false;
            prefs.AskQuit = false;
            prefs.SessionFormat = "((Velnonex.Chart.StaticChartSession,A0T,(tactico.daily-default,NK225)))";
            prefs.SavedAccount = "user01";
            cs.Preferences.Flush();

            ICoreServices restarted = OpenPreferenceStore(profile);
            FixedPreferences read = new FixedPreferences();
            read.RegisterExtension(restarted.PreferenceExtensionPoint);
            Assert.False(read.FirstLaunch);
            Assert.False(read.AskQuit);
            Assert.Equal("((Velnonex.Chart.StaticChartSession,A0T,(tactico.daily-default,NK225)))", read.SessionFormat);
            Assert.Equal("user01", read.SavedAccount);
            Assert.False(read.EnableWebProxy);
            Assert.Same(read.AskQuitItem, restarted.Preferences.FindPreferenceFolder("cyritia.common").ChildAt(read.AskQuitItem.Index));
        }
    }
}
