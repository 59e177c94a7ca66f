using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Brarevan.ORT;
using Poderosa.Boot;
using Poderosa.Forms;
using Poderosa.Plugins;
using Velnonex.Chart;
using Velnonex.Data;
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
            // a user-operation value (as a free line's), registered as FreeLineSerializeUtil registers the stored ones
            Func<DynamicPreferenceItemImpl> line = () => {
                DynamicPreferenceItemImpl i = new DynamicPreferenceItemImpl(new DynamicPreferenceItemImpl(null, "freeline", ""), "7203", "");
                VelnonexRoot.FixedPreferences.Chart.UserOperation.RegisterItem(i);
                return i;
            };
            prefs.Chart.UserOperation.InternalSetValue(line(), "v");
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
            // a run that does not read it writes it again
            line();
            restarted.Preferences.Flush();
            OpenPreferenceStore(profile);
            Assert.Equal("v", VelnonexRoot.FixedPreferences.Chart.UserOperation.InternalGetValue(line()));
        }

        // the bookmarks read back at the start: a folder holding no stocks of its own still resolves the stocks of the
        // folders under it (the root and "A" hold none, "B" holds 7201)
        [Fact]
        public void StocksInASubfolderAreReadBackAtTheStart()
        {
            VelnonexEnvironmentParam param = new VelnonexEnvironmentParam();
            param.SetupForUnitTest();
            VelnonexRoot.Init(param);
            BasicStockProfile p = new BasicStockProfile("銘柄7201", "7201", StockProfileFlags.None, 100);
            p.CreatePrimary(StockExchange.T, StockExchangeSubType.Ichibu, StockFlags.None);
            VelnonexRoot.GlobalStockCollection.Add(p);
            Poderosa.StructuredText content = new Poderosa.StructuredText("content"), a = new Poderosa.StructuredText("A"), b = new Poderosa.StructuredText("B");
            b.Set("stocks", "7201");
            a.AddChild(b);
            content.AddChild(a);
            Velnonex.Bookmark.BookmarkFeature bookmark = new Velnonex.Bookmark.BookmarkFeature();
            bookmark.LoadFrom(content);
            bookmark.AssureLateBind();
            Velnonex.Bookmark.BookmarkFolder folder = bookmark.RootFolder.Folders[0].Folders[0];
            Assert.Equal("B", folder.Name);
            Assert.Same(p.Primary, ((Velnonex.Bookmark.StockBookmark)Assert.Single(folder.Items)).Stock);
        }

        // in the started program: the layout restored (as BootProcedureServer does at the start) opens the two charts in
        // order with the second active, and the layout written at exit (OnStartShutdown) is the same string
        [Fact]
        public void LayoutStringWrittenAtExitRestoresTheSameSessions()
        {
            const string layout = "((Velnonex.Chart.StaticChartSession,A0F,(env.daily,7201)),(Velnonex.Chart.StaticChartSession,A0T,(env.daily,7202)))";
            string[] codes = null;
            bool secondActive = false;
            ProgramStart.Run("layout", new string[] {
                    "zenmelio.tactico", "welvotro.cyritia", "jp.co.dravavan.tactico.figureBoard", "jp.co.dravavan.tactico.alert", "jp.co.dravavan.tactico.ordering" },
                delegate(IPoderosaWorld world, Form main) {
                    ChartTests.Loader loader = new ChartTests.Loader();
                    typeof(DateBasedQuoteProvider).GetField("_dataLoader", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(VelnonexRoot.DateBasedQuoteProvider, loader);
                    foreach (string code in new[] { "7201", "7202" }) {
                        BasicStockProfile p = new BasicStockProfile("銘柄" + code, code, StockProfileFlags.None, 100);
                        p.CreatePrimary(StockExchange.T, StockExchangeSubType.Ichibu, StockFlags.None);
                        VelnonexRoot.GlobalStockCollection.Add(p);
                        loader.Data[p.Primary] = new int[][] { new int[] { 20240304, 1000, 1010, 990, 1000, 500 } };
                    }
                    VelnonexRoot.GlobalStockCollection.AfterRegistrationAction();
                    ExtensionKit kit = new ExtensionKit("env.tactico");
                    new XmlORReader("env.tactico", new StringReader("<tactico-extension id='env' version='1.0'><chart id='daily' description='日足' unit='daily'/></tactico-extension>")).Read(VelnonexRoot.SchemaRoot.ExtensionKitSchema, kit);
                    kit.Load();
                    VelnonexRoot.SchemaRoot.AddFixedExtensionKit(kit);

                    // the first launch's default layout is closed first
                    IPoderosaMainWindow w = VelnonexPlugin.Instance.WindowManager.MainWindows[0];
                    foreach (var d in w.DocumentTabFeature.Documents.ToArray())
                        VelnonexPlugin.Instance.SessionManager.CloseDocument(d);
                    SessionSerializing.RestoreSessions(layout);
                    codes = w.DocumentTabFeature.Documents.Select(d => ((StaticChartSession)d.OwnerSession).CurrentStock.Profile.Code).ToArray();
                    secondActive = w.DocumentTabFeature.ActiveDocument == w.DocumentTabFeature.Documents[1];
                });
            Assert.Equal(new[] { "7201", "7202" }, codes);
            Assert.True(secondActive);
            Assert.Equal(layout, VelnonexRoot.FixedPreferences.SessionFormat);
        }

        // in the started program: a kit in the user data folder's extension folder with an element the kit schema does not
        // know is named with its file and line in the loading log, and is not kept
        [Fact]
        public void AKitWithABadElementIsReportedInTheLoadingLogWithItsLine()
        {
            VelnonexLoadingLog log = new VelnonexLoadingLog(null);
            SchemaRoot root = null;
            ProgramStart.Run("badkit", new string[] {
                    "zenmelio.tactico", "welvotro.cyritia", "jp.co.dravavan.tactico.figureBoard", "jp.co.dravavan.tactico.alert", "jp.co.dravavan.tactico.ordering" },
                delegate(IPoderosaWorld world, Form main) {
                    string dir = VelnonexRoot.PathInfo.DataHomeDir + "extension";
                    Directory.CreateDirectory(dir);
                    File.WriteAllText(Path.Combine(dir, "bad.tactico"), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<tactico-extension id=\"bad\" version=\"1.0\">\n  <chart id=\"daily-x\" description=\"x\" unit=\"daily\"/>\n  <unknownElement/>\n</tactico-extension>\n");
                    root = new ExtensionFileLoader().Reload(log);
                });
            Assert.Contains(log.GetMessagesAsStringArray(), m => m.Contains("bad.tactico") && m.Contains("行4") && m.Contains("unknownElement"));
            Assert.DoesNotContain(root.EnumExtensionKits(), k => k.id.Value == "bad");
        }
    }
}
