using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using Brarevan.IO;
using Brarevan.LocationOperation;
using Brarevan.ORT;
using Poderosa.Boot;
using Poderosa.Plugins;
using Poderosa.Preferences;
using Velnonex.Drawing;
using Velnonex.Screening;
using Xunit;

namespace Velnonex.Tests {
    public class FoundationTests {
        private static ORTypeInfo StrategySchema() {
            ORTypeInfoCollection types = new ORTypeInfoCollection();
            types.Add(typeof(AutoTradingCondition));
            return types.Add(typeof(AutoTradingStrategy));
        }
        private static AutoTradingStrategy Read(string xml) {
            AutoTradingStrategy s = new AutoTradingStrategy();
            new XmlORReader("kit.xml", new StringReader(xml)).Read(StrategySchema(), s);
            return s;
        }

        // an extension-kit strategy element becomes objects whose texts remember where they were read
        [Fact]
        public void SchemaXmlIsReadIntoObjectsWithOrigins() {
            AutoTradingStrategy s = Read(
                "<strategy name=\"golden\" longshort=\"long\">\n" +
                "  <maxDayCount>10</maxDayCount>\n" +
                "  <entry><condition>close &gt; ma(25)</condition><label>E1</label></entry>\n" +
                "  <entry type=\"t\"><condition>x</condition></entry>\n" +
                "  <exit><condition>y</condition></exit>\n" +
                "</strategy>");
            Assert.Equal("golden", s.name.ParseMandatoryString());
            Assert.Equal(10, s.maxDayCount.ParseMandatoryInt());
            Assert.True(s.tomorrowOpenClosing.IsOmitted);
            Assert.Equal(5, s.tomorrowOpenClosing.ParseOptionalInt(5));
            Assert.Equal(2, s.entry.Count);
            Assert.Single(s.exit);
            Assert.Empty(s.losscut);
            AutoTradingCondition e = s.entry[0];
            Assert.Equal("close > ma(25)", e.condition.Value);
            Assert.Equal("E1", e.label.Value);
            Assert.Equal(3, e._location.Line);
            Assert.Equal(3, e.condition.Line);
            Assert.Equal("kit.xml", e.condition.ContainerLocation.FileName);
            Assert.StartsWith("ファイルkit.xml 行3", e.condition.LocationString);
            Assert.Equal("t", s.entry[1].type.Value);
            Assert.Equal(1, s._location.Line);
        }

        // a kit with an element the schema does not know, or a value of the wrong kind, is reported with its line
        [Fact]
        public void MalformedSchemaIsReportedWithItsLine() {
            IOException ex = Assert.Throws<IOException>(() => Read(
                "<strategy name=\"s\">\n" +
                "  <entry>\n" +
                "    <bogus>1</bogus>\n" +
                "  </entry>\n" +
                "</strategy>"));
            Assert.StartsWith("ファイルkit.xml 行3", ex.Message);
            Assert.Contains("bogus", ex.Message);

            Assert.Throws<IOException>(() => Read("<strategy name=\"a\"><name>b</name></strategy>"));

            AutoTradingStrategy s = Read("<strategy>\n<maxDayCount>ten</maxDayCount></strategy>");
            FormatException fe = Assert.Throws<FormatException>(() => s.maxDayCount.ParseMandatoryInt());
            Assert.StartsWith("ファイルkit.xml 行2", fe.Message);
            Assert.Contains("maxDayCount", fe.Message);
        }

        // a chart view splits its area into a title strip, a volume pane and the main pane
        [Fact]
        public void RectOpSplitsAreaIntoPanes() {
            BRect title = new BRect(), volume = new BRect(), main = new BRect();
            RectOp op = new RectangleOperatorBuilder()
                .SplitFixed(SplitDir.Top, 20).ProbeBRect(title).CloseBranch()
                .SplitRatio(SplitDir.Bottom, 0.25f, 10).ProbeBRect(volume).CloseBranch()
                .ProbeBRect(main)
                .Finish();
            op.Rect(new Rectangle(0, 0, 200, 120));
            Assert.Equal(new Rectangle(0, 0, 200, 20), title.Value);
            Assert.Equal(new Rectangle(0, 95, 200, 25), volume.Value);
            Assert.Equal(new Rectangle(0, 20, 200, 75), main.Value);

            // too little height for the volume pane's minimum: it disappears and the main pane keeps the rest
            op.Rect(new Rectangle(0, 0, 200, 50));
            Assert.True(volume.IsEmpty);
            Assert.Equal(new Rectangle(0, 20, 200, 30), main.Value);
        }

        // the daily candle database is read through a read-only mapping of the file
        [Fact]
        public void MemoryMappedFileReadsTheFile() {
            string path = Path.GetTempFileName();
            try {
                byte[] data = new byte[64];
                for (int i = 0; i < 16; i++) BitConverter.GetBytes(i * 100).CopyTo(data, i * 4);
                File.WriteAllBytes(path, data);
                MemoryMappedFile mmf = MemoryMappedFile.Create(path, MapProtection.PageReadOnly, data.Length, null);
                IntPtr p = mmf.MapView(MapAccess.FileMapRead, 0, data.Length);
                Assert.Equal(500, Marshal.ReadInt32(p, 5 * 4));
                Assert.Equal(1500, Marshal.ReadInt32(p, 15 * 4));
                mmf.Dispose();
            }
            finally {
                File.Delete(path);
            }
        }

        private class LineSettings : DrawingSettingsBase {
            public DSBrush background;
            public DSFont labelFont;
            public DSPenStyle line;
            public DSInt pitch;
            public LineSettings() : base("line") {
            }
            protected override void CreateElements() {
                background = DefineBrush("background", Color.FromArgb(255, 0, 128));
                labelFont = DefineFont("labelFont", "Arial", 9, FontStyle.Bold);
                line = DefinePenStyle("line", Color.Red, BPenStyle.DashStyle.Dot, 2);
                pitch = DefinePositiveInt("pitch", 12);
            }
        }
        private class DrawingSupplier : PreferenceSupplierImpl {
            public readonly LineSettings Settings = new LineSettings();
            public DrawingSupplier() : base("test.drawing") {
            }
            public override void InitializePreference(IPreferenceBuilder builder, IPreferenceFolder folder) {
                Settings.Define(builder, folder);
            }
        }
        private static LineSettings OpenDrawingSettings(string profile, out ICoreServices cs) {
            cs = (ICoreServices)PoderosaStartup.CreatePoderosaApplication(new string[] { "-p", profile }).GetAdapter(typeof(ICoreServices));
            DrawingSupplier s = new DrawingSupplier();
            cs.PreferenceExtensionPoint.RegisterExtension(s);
            return s.Settings;
        }

        // colors, fonts, pens and numbers of a drawing-settings group are kept as preference text and read back from it,
        // also after the option file is written and read by a new start
        [Fact]
        public void DrawingSettingsItemsRoundTripThroughTheirStringForm() {
            string profile = Path.Combine(Path.GetTempPath(), "velnonex-ds-" + Guid.NewGuid().ToString("N"));
            ICoreServices cs;
            LineSettings s = OpenDrawingSettings(profile, out cs);

            Assert.Equal(Color.FromArgb(255, 0, 128).ToArgb(), s.background.col.ToArgb());
            Assert.Equal("Arial", s.labelFont.SmartFont.name);
            Assert.Equal(9f, s.labelFont.SmartFont.size);
            Assert.Equal(FontStyle.Bold, s.labelFont.SmartFont.style);
            Assert.Equal(Color.Red.ToArgb(), s.line.Color.ToArgb());
            Assert.Equal(2, s.line.Width);
            Assert.Equal(System.Drawing.Drawing2D.DashStyle.Dot, s.line.P.DashStyle);
            Assert.Equal(12, s.pitch.V);

            // the option dialog writes new values in the same text forms
            SmartFont f = new SmartFont();
            f.Set("Courier New", 11.5f, FontStyle.Italic);
            s.background.PreferenceItem.Value = DrawingUtil.ColorToString(Color.FromArgb(128, 10, 20, 30));
            s.labelFont.PreferenceItem.Value = f.ToString();
            BPenStyle pen = new BPenStyle(Color.FromArgb(0, 64, 255), BPenStyle.DashStyle.Solid, 3);
            pen.visible = false;
            s.line.PreferenceItem.Value = pen.ToString();
            s.pitch.UnderlyingItem.AsInt().Value = 0;     // refused: the pitch must be positive
            cs.Preferences.Flush();

            LineSettings r = OpenDrawingSettings(profile, out cs);
            Assert.Equal(Color.FromArgb(128, 10, 20, 30).ToArgb(), r.background.col.ToArgb());
            Assert.Equal("Courier New", r.labelFont.SmartFont.name);
            Assert.Equal(11.5f, r.labelFont.SmartFont.size);
            Assert.Equal(FontStyle.Italic, r.labelFont.SmartFont.style);
            Assert.Equal(Color.FromArgb(0, 64, 255).ToArgb(), r.line.Color.ToArgb());
            Assert.Equal(3, r.line.Width);
            Assert.False(BPenStyle.Parse(r.line.PreferenceItem.Value).visible);
            Assert.Equal(12, r.pitch.V);
        }
    }
}
