/*
 * Holds configuration types for auto-trading tests and indicator editing, plus a compact on-disk
 * daily price database and the UI that builds and configures it. MMFQuoteBaseBuilder copies the
 * trailing daily candles of each stock into one file, rescaling prices and filling no-volume days,
 * and writes a table of 16-byte tags at the front last. MMFQuoteBase later maps that file
 * read-only and finds candles by stock code. MMFQuoteBaseBuildingDialog runs the builder on a
 * worker thread and reports progress to the UI thread. The option panel and its extension wrapper
 * read and write screening preferences, including the maximum candle count the builder keeps.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Velnonex;
using Velnonex.Chart;
using Velnonex.Data;
using Velnonex.Environment;
using Velnonex.Forms;
using Velnonex.Values;

using Poderosa;
using Poderosa.Preferences;

using Brarevan.IO;
using Brarevan.ORT;



namespace Velnonex.Screening {
    public class AutoTradingSchema : ExtensionKitItemWithParameter {
        
        public ORText title, initialCash, filter, editor, termStats, customSignalFilter, customSignalFilterParameter, resultDisplayStyle, longshort, parameterDescription, maxDayCount, maxDayCountAction, misconfigTradeRule, exitAndLosscutConflict, tomorrowOpenClosing;
        public ORCollectionMember<AutoTradingCondition> entry, exit, losscut;
        public ORCollectionMember<AutoTradingStrategy> strategy;
        public SignalSelectorSchema signalSelector;
        public ORCollectionMember<AutoTradingAdditionalColumn> entryColumn, exitColumn;
        
        /// <summary>
        /// Only the six collection members are created here; the ORText fields and signalSelector
        /// are left to whatever fills the object.
        /// </summary>
        public AutoTradingSchema() {
            entryColumn = new ORCollectionMember<AutoTradingAdditionalColumn>();
            exitColumn = new ORCollectionMember<AutoTradingAdditionalColumn>();
            strategy = new ORCollectionMember<AutoTradingStrategy>();
            entry = new ORCollectionMember<AutoTradingCondition>();
            exit = new ORCollectionMember<AutoTradingCondition>();
            losscut = new ORCollectionMember<AutoTradingCondition>();
        }

        private void AvoidWarning() {
            title = longshort = termStats = default(ORText);
            signalSelector = new SignalSelectorSchema();
        }

        /// <summary>
        /// The comparison is case-sensitive: only exactly "short" or "long" is accepted, and any
        /// other value throws a FormatException built from the element.
        /// </summary>
        public static LongShort ParseLongShort(ORText text) {
            string s = text.ParseOptionalString("long");
            if(s=="short")
                return LongShort.Short;
            else if(s=="long")
                return LongShort.Long;
            else
                throw new FormatException(ORText.FormatMulformedElementMessage(text, "売買"));
        }

        /// <summary>
        /// The value is lower-cased first, so "TodayClose" and "todayclose" match alike. Two
        /// spellings map to Gyakusashine ("limitorder", "gyakusashine") and two to Yorisashi
        /// ("yorisashi", "yorisasi"). An unknown value throws FormatException.
        /// </summary>
        public static ConditionType ParseConditionType(ORText text) {
            string lstr = text.ParseOptionalString("tomorrowopen").ToLower();
            if(lstr=="tomorrowopen")
                return ConditionType.TomorrowOpen;
            else if(lstr=="tomorrowclose")
                return ConditionType.TomorrowClose;
            else if(lstr=="todayclose")
                return ConditionType.TodayClose;
            else if(lstr=="sashine")
                return ConditionType.Sashine;
            else if(lstr=="limitorder" || lstr=="gyakusashine")
                return ConditionType.Gyakusashine;
            else if(lstr=="yorisashi" || lstr=="yorisasi")
                return ConditionType.Yorisashi;
            else
                throw new FormatException(ORText.FormatMulformedElementMessage(text, "condition"));
        }
    }


    public class PilotAutoTrading : ExtensionKitItemWithParameter {
        public ORText target, stock, outputfile;

        public ORCollectionMember<FeedParameter> feedParameter;

        public PilotAutoTrading() {
            feedParameter = new ORCollectionMember<FeedParameter>();
        }

        /// <summary>
        /// Each feed parameter carries a name and start, end and step values as text.
        /// </summary>
        public class FeedParameter : OriginReportableObject {
            public ORText name, start, end, step;
        }
    }


    public class StEditorIndicatorItem : ExtensionKitItem {
        public ORText parameters, defaultArgs, paramExpression, label, title;

        private Velnonex.Script.ParameterListDefinition _parsedParameterDefinition;
        /// <summary>
        /// Parses parameters on the first read and caches the result. Later reads return the cached
        /// definition even if parameters has changed since.
        /// </summary>
        public Velnonex.Script.ParameterListDefinition ParsedParameterDefinition {
            get {
                if(_parsedParameterDefinition==null)
                    _parsedParameterDefinition = Velnonex.Script.Expression.ParseParameterListDefinition(parameters);

                return _parsedParameterDefinition;
            }
        }

        private bool _hasArgs;
        public bool HasArgs {
            get { return _hasArgs; }
            set { _hasArgs = value; }
        }

    }

    /// <summary>
    /// Read side of the daily database. The file starts with 16-byte stock tags, ended by a tag
    /// whose first byte is zero. The candle data for each tag lies at that tag's offset from the
    /// start of the file, 32 bytes per candle.
    /// </summary>
    public class MMFQuoteBase {

        /// <summary>
        /// The builder reserves 0x10000 bytes for the tag table, which equals MAX_STOCK_COUNT *
        /// STOCK_TAG_SIZE.
        /// </summary>
        public const int MAX_STOCK_COUNT = 4096;
        public const int STOCK_TAG_SIZE = 16;

        private Dictionary<string, StockTag> _tagMap;
        private MemoryMappedFile _memoryMappedFile;
        private IntPtr _baseAddress;
        private string _path;
        
        /// <summary>
        /// Maps the whole file read-only and walks the tags from the start until a zero first byte;
        /// a repeated code makes Dictionary.Add throw. The view pointer is kept as the base for
        /// every candle lookup, so the object must not be used after Dispose.
        /// </summary>
        public unsafe MMFQuoteBase(string path) {
            _path = path;
            FileInfo info = new FileInfo(path);
            _tagMap = new Dictionary<string, StockTag>();
            _memoryMappedFile = MemoryMappedFile.Create(path, MapProtection.PageReadOnly, info.Length, null);
            IntPtr ptr = _memoryMappedFile.MapView(MapAccess.FileMapRead, 0, (int)info.Length);
            byte *bptr = (byte*)ptr.ToPointer();
            while(*bptr!=0) {
                StockTag tag = new StockTag(bptr);
                _tagMap.Add(tag.code, tag);
                bptr += STOCK_TAG_SIZE;
            }
            _baseAddress = ptr;
        }

        public int TagCount {
            get { return _tagMap.Count; }
        }

        public void Dispose() {
            _memoryMappedFile.Dispose();
        }
        
        /// <summary>
        /// Builds an MMFQuote pointing into the mapping at base + tag.offset, with Size / 32
        /// candles; for example, a tag of size 16000 gives 500 candles. The return value is the
        /// fully-read flag of the tag, so result can be set while the method returns false. An
        /// unknown code gives null and false.
        /// </summary>
        public bool RequestMMFQuote(string code, out MMFQuote result) {
            StockTag tag;
            if(_tagMap.TryGetValue(code, out tag)) {
                result = new MMFQuote(new IntPtr(_baseAddress.ToInt64() + tag.offset), tag.Size / 32, Quote.QuoteUnit.Daily);
                return tag.FullyRead;
            }
            else {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown code, unlike RequestMMFQuote.
        /// </summary>
        public StockTag GetStockTag(string code) {
            return _tagMap[code];
        }

        /// <summary>
        /// One 16-byte header entry. Bytes 0-7 hold the ASCII code padded with zeros, bytes 8-11
        /// the data offset, and bytes 12-15 the size in bytes, with the top bit as the fully-read
        /// flag.
        /// </summary>
        public class StockTag {
            public string code;
            public int offset;
            public uint sizeAndFlags;
            
            /// <summary>
            /// Trims trailing zero bytes from the 8-byte code field; for example, "1234" followed
            /// by four zeros gives l = 3 and a four-character code.
            /// </summary>
            public unsafe StockTag(byte *ptr) {
                int l = 7;
                while(ptr[l]==0 && l>=0)
                    l--;
                code = new string((sbyte*)ptr, 0, l+1, System.Text.Encoding.ASCII);
                offset = *(int*)(ptr+8);
                sizeAndFlags = *(uint*)(ptr+12);
            }
            public StockTag() {
            }

            /// <summary>
            /// Packs size into the low 31 bits and fully_read into bit 31; for example, size 16000
            /// with fully_read set gives 0x80003E80.
            /// </summary>
            public void SetSizeAndFlags(int size, bool fully_read) {
                uint newval = (uint)size;
                if(fully_read)
                    newval |= 0x80000000U;
                this.sizeAndFlags = newval;
            }
            public bool FullyRead {
                get { return (sizeAndFlags & 0x80000000U) != 0; }
            }
            public int Size {
                get { return (int)(sizeAndFlags & 0x7fffffff); }
            }

            /// <summary>
            /// Writes this tag in the layout the pointer constructor reads back; buf must be at
            /// least 16 bytes long.
            /// </summary>
            public unsafe void FormatTo(byte[] buf) {
                byte[] bcode = System.Text.Encoding.ASCII.GetBytes(code);
                fixed(byte *p = buf) {
                    int i = 0;
                    for(; i<bcode.Length; i++)
                        p[i] = bcode[i];
                    while(i<8)
                        p[i++] = (byte)0;
                    *(int*)(p+8) = offset;
                    *(int*)(p+12) = (int)sizeAndFlags;
                }
            }
        }
    }

    /// <summary>
    /// Writes the database file. The first 0x10000 bytes are reserved for the tag table, candle
    /// data follows from that offset in append order, and Close writes the tags last. Call
    /// AppendQuote once per stock, then Close.
    /// </summary>
    public class MMFQuoteBaseBuilder {
        /// <summary>
        /// Candle data is gathered in memory for up to this many full-size stocks before each write
        /// to the file.
        /// </summary>
        const int STOCKS_IN_FILEBUFFER = 1000;

        System.Collections.Generic.List<MMFQuoteBase.StockTag> _tags;
        /// <summary>
        /// File offset where the next stock's data will land. It matches the stream position
        /// because every buffered byte is later written in the same order.
        /// </summary>
        int _currentOffset;
        int _maxCandleCount;
        System.IO.FileStream _stream;
        byte[] _stockBuffer;
        
        byte[] _fileBuffer;
        int _fileBufferOffset;

        public MMFQuoteBaseBuilder(string path, int maxCandleCount) {
            _stream = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write);
            _maxCandleCount = maxCandleCount;
            _tags = new System.Collections.Generic.List<MMFQuoteBase.StockTag>();
            // The stream is extended to and positioned after the tag area, so data can be written
            // sequentially and Close can fill in the header afterwards.
            _currentOffset = 0x10000;
            _stream.SetLength(_currentOffset);

            _stream.Seek(_currentOffset, System.IO.SeekOrigin.Begin);

            // Each candle is 32 bytes, so this buffer holds the most data one stock can
            // contribute; for example, 500 candles need 16000 bytes.
            _stockBuffer = new byte[32 * _maxCandleCount];
            _fileBuffer = new byte[_stockBuffer.Length*STOCKS_IN_FILEBUFFER];
            _fileBufferOffset = 0;
        }

        /// <summary>
        /// Keeps only the last _maxCandleCount candles of the stock file. With a limit of 500 and a
        /// 20000-byte file, reading starts at 4000, leng is 16000 and fully_read is false. A
        /// 12000-byte file is read from 0 and marked fully read.
        /// </summary>
        public void AppendQuote(BasicStockProfile prof, System.IO.Stream fs) {
            bool fully_read = (fs.Length <= _maxCandleCount * 32);
            
            long tpos = System.Math.Max(fs.Length - _maxCandleCount * 32, 0);
            long pos = fs.Seek(tpos, System.IO.SeekOrigin.Begin);
            
            int leng = (int)(fs.Length - pos);
            fs.Read(_stockBuffer, 0, leng);

            AdjustDataInBuffer(prof, leng);

            //write to mmf

            if(_fileBufferOffset + leng >= _fileBuffer.Length) {
                _stream.Write(_fileBuffer, 0, _fileBufferOffset);
                _fileBufferOffset = 0;
            }
            System.Buffer.BlockCopy(_stockBuffer, 0, _fileBuffer, _fileBufferOffset, leng);
            _fileBufferOffset += leng;
            
            // The tag records where this stock's data begins in the final file, which is the
            // running offset, not the position inside the file buffer.
            MMFQuoteBase.StockTag tag = new MMFQuoteBase.StockTag();
            tag.code = prof.Code;
            tag.offset = _currentOffset;
            tag.SetSizeAndFlags(leng, fully_read);
            _tags.Add(tag);

            _currentOffset += leng;
        }
 
        /// <summary>
        /// Rewrites the candles in _stockBuffer in place. Each candle is eight ints, and the field
        /// positions come from the OffsetByIntPtr values of the Candle delegates.
        /// </summary>
        private unsafe void AdjustDataInBuffer(BasicStockProfile prof, int length) {
            //swap yobine scale
            int lld = 0;
            int candle_count = length / 32;
            
            fixed(byte *p = _stockBuffer) {
                int *ip = (int*)p;
                for(int i=0; i<candle_count; i++) {
                    int* ipi = ip + i*8;
                    int open = *(ipi+Candle.OpenDelegate.OffsetByIntPtr);
                    int high = *(ipi+Candle.HighDelegate.OffsetByIntPtr);
                    int low = *(ipi+Candle.LowDelegate.OffsetByIntPtr);
                    int close = *(ipi+Candle.CloseDelegate.OffsetByIntPtr);
                    CheckYobineScale2014(ref open);
                    CheckYobineScale2014(ref high);
                    CheckYobineScale2014(ref low);
                    CheckYobineScale2014(ref close);
                    *(ipi+Candle.OpenDelegate.OffsetByIntPtr) = open;
                    *(ipi+Candle.HighDelegate.OffsetByIntPtr) = high;
                    *(ipi+Candle.LowDelegate.OffsetByIntPtr) = low;
                    *(ipi+Candle.CloseDelegate.OffsetByIntPtr) = close;

                    // A zero-volume candle after any traded candle takes the last traded close as
                    // its open, high, low and close. Zero-volume candles before the first traded
                    // one are left as they are.
                    int volume = *(ipi+Candle.VolumeDelegate.OffsetByIntPtr);
                    if(volume!=0) {
                        lld = close;
                    }
                    else if(lld!=0) {
                        *(ipi+Candle.OpenDelegate.OffsetByIntPtr) = lld;
                        *(ipi+Candle.HighDelegate.OffsetByIntPtr) = lld;
                        *(ipi+Candle.LowDelegate.OffsetByIntPtr) = lld;
                        *(ipi+Candle.CloseDelegate.OffsetByIntPtr) = lld;
                    }
                }
            }

            // Split information, when present, is applied to the buffer after the price rescaling.
            if(prof.SplitInfo!=null && prof.SplitInfo.Length>0) {
                QuoteConverter.ReflectSplitInMemory(_stockBuffer, length, prof.SplitInfo, false);
            }
        }

        /// <summary>
        /// If bit 31 is clear, the price is multiplied by ten, so 1234 becomes 12340; if it is set,
        /// the bit is cleared and the rest is kept. The int is widened to long for the test, and
        /// because a set bit 31 makes the int negative, sign extension keeps that bit in the masked
        /// result.
        /// </summary>
        private void CheckYobineScale2014(ref int price) {
            if((price & 0x80000000L)==0)
                price *= 10;
            else
                price = price & 0x7fffffff;
        }

        /// <summary>
        /// Writes any buffered candle data, then returns to the start and writes each tag, followed
        /// by an all-zero tag that ends the scan in MMFQuoteBase.
        /// </summary>
        public void Close() {
            if(_fileBufferOffset > 0) {
                _stream.Write(_fileBuffer, 0, _fileBufferOffset);
                _stream.Flush();
            }
            

            _stream.Seek(0, System.IO.SeekOrigin.Begin);
            byte[] b = new byte[MMFQuoteBase.STOCK_TAG_SIZE];
            foreach(MMFQuoteBase.StockTag tag in _tags) {
                tag.FormatTo(b);
                _stream.Write(b, 0, b.Length);
            }
            b = new byte[MMFQuoteBase.STOCK_TAG_SIZE];
            _stream.Write(b, 0, b.Length);

            _stream.Close();
        }
    }

    /// <summary>
    /// Registers the panel below as an options page for the one preference folder listed; values[0]
    /// is taken to be that folder.
    /// </summary>
    public class ScreeningAndAutoTradingOptionPanelExtension : Poderosa.Usability.IOptionPanelExtension {
        private ScreeningAndAutoTradingOptionPanel _panel;

        public string Caption {
            get { return "売買検証"; }
        }
        public Image Icon {
            get { return VelnonexRoot.CommonIcons.LargeSessions.GetBitmap(2); }
        }
        public string[] PreferenceFolderIDsToEdit {
            get { return new string[]{"cyritia.screening"}; }
        }
        public Panel ContentPanel {
            get { return _panel; }
        }

        /// <summary>
        /// Reuses the panel if it exists, otherwise creates it, then loads values from the first
        /// folder. Commit relies on this having run first.
        /// </summary>
        public void InitiUI(IPreferenceFolder[] values) {
            if(_panel==null)
                _panel = new ScreeningAndAutoTradingOptionPanel();
            _panel.InitUI(values[0]);
        }
        public bool Commit(IPreferenceFolder[] values) {
            return _panel.Commit(values[0]);
        }
        public void Dispose() {
            if(_panel!=null)
                _panel.Dispose();
            _panel = null; // a later InitiUI builds a fresh panel
        }
    }

    /// <summary>
    /// Builds its controls once in the constructor. InitUI fills them from a preference folder and
    /// Commit writes them back. In the FX edition the maximum-days and auto-update controls are
    /// never created, and both methods skip them under the same check.
    /// </summary>
    public class ScreeningAndAutoTradingOptionPanel : Panel {
        Label _maximumDateLengthLabel, _maximumDateLengthLabel2, _autoTradingDateDisplayLabel, _chartSchemaForScreeningResultActivationLabel;
        ComboBox _autoTradingDateDisplayBox, _chartSchemaForScreeningResultActivationBox;
        TextBox _maximumDateLengthBox;
        CheckBox _MMFQuoteAutoUpdateBox;

        /// <summary>
        /// Full IDs of the daily chart schemas, in the same order as the items of the chart combo
        /// box, so a selected index maps straight to an ID.
        /// </summary>
        string[] _dailyChartIDs;

        public ScreeningAndAutoTradingOptionPanel() {
            // p is the left margin, fr the x position of the input column, fw the label width up
            // to it, and l the row height; top moves down as rows are added.
            int p = 8;
            int fr = 264;
            int fw = fr-8;
            int l = 19;
            int top = 8;
            if(!VelnonexVersionInfo.IsFXEdition) {
                _maximumDateLengthLabel = FormUtil.CreateLabel("スクリーニング/自動売買検証で有効な最大日数");
                _maximumDateLengthBox = new TextBox();
                _maximumDateLengthLabel.Location = new Point(p, top+2);
                _maximumDateLengthLabel.Size = new Size(fw,l);
                _maximumDateLengthBox.Location = new Point(fr, top);
                _maximumDateLengthBox.Size = new Size(80, l);
                top += l;
                _maximumDateLengthLabel2 = FormUtil.CreateLabel("(数値を大きくすると長期の検証が可能になりますが,\nメモリ消費量が増大します)");
                _maximumDateLengthLabel2.Location = new Point(p, top);
                _maximumDateLengthLabel2.Size = new Size(fw, 36);
                top += 48;
            }

            _autoTradingDateDisplayLabel = FormUtil.CreateLabel("自動売買検証の結果一覧での日付表示");
            _autoTradingDateDisplayLabel.Location = new Point(p, top);
            _autoTradingDateDisplayLabel.Size = new Size(fw, l);
            _autoTradingDateDisplayBox = FormUtil.CreateComboBox(new string[]{"条件成立時", "取引時"});
            _autoTradingDateDisplayBox.Location = new Point(fr, top);
            _autoTradingDateDisplayBox.Size = new Size(104, l);
            top += 28;
            
            _chartSchemaForScreeningResultActivationLabel = FormUtil.CreateLabel(VelnonexVersionInfo.IsFXEdition? "自動売買検証結果をクリック\nしたとき開くチャート": "スクリーニング/自動売買検証結果をクリック\nしたとき開くチャート");
            _chartSchemaForScreeningResultActivationLabel.Location = new Point(p, top+2);
            _chartSchemaForScreeningResultActivationLabel.Size = new Size(fw, l+16);
            _chartSchemaForScreeningResultActivationBox = FormUtil.CreateComboBox();
            _chartSchemaForScreeningResultActivationBox.Location = new Point(fr, top+8);
            _chartSchemaForScreeningResultActivationBox.Size = new Size(104, l);
            top += 44;

            if(!VelnonexVersionInfo.IsFXEdition) {
                _MMFQuoteAutoUpdateBox = new CheckBox();
                _MMFQuoteAutoUpdateBox.Text = "日足データ更新時にデータベースを自動作成する(&B)\n(チェックするとスクリーニング等での事前処理が不要になりますが、日々のデータ更新がやや遅くなります)";
                _MMFQuoteAutoUpdateBox.Location = new Point(p, top);
                _MMFQuoteAutoUpdateBox.Size = new Size(400, l+32);
            }

            
            // Only controls that exist in this edition are added, so none of the unset fields
            // enters the collection.
            if(VelnonexVersionInfo.IsFXEdition) {
                Controls.AddRange(new Control[]{_autoTradingDateDisplayLabel, _autoTradingDateDisplayBox, _chartSchemaForScreeningResultActivationLabel, _chartSchemaForScreeningResultActivationBox});
            }
            else {
                Controls.AddRange(new Control[]{_maximumDateLengthLabel, _maximumDateLengthBox, _maximumDateLengthLabel2,  
                                                _autoTradingDateDisplayLabel, _autoTradingDateDisplayBox, 
                                                _chartSchemaForScreeningResultActivationLabel, _chartSchemaForScreeningResultActivationBox,
                                                _MMFQuoteAutoUpdateBox});
            }
        }

        /// <summary>
        /// Refills the chart list from the static schemas, keeping only daily ones. If the stored
        /// ID matches none of them, selectedIndex stays -1 and nothing is selected.
        /// </summary>
        public void InitUI(IPreferenceFolder f) {
            ScreeningPreferences pref = ScreeningPlugin.Instance.Preferences;
            
            //chart schema list
            System.Collections.Generic.List<ChartSchema> schemes = new System.Collections.Generic.List<ChartSchema>();
            VelnonexRoot.SchemaRoot.CollectStaticChartSchema(schemes);

            int index = 0;
            int selectedIndex = -1;
            System.Collections.Generic.List<string> fullIDs = new System.Collections.Generic.List<string>();
            string scheme_id = f.ChildAt(pref.ChartSchemaForScreeningResultActivationItem.Index).AsItem().AsString().Value;
            _chartSchemaForScreeningResultActivationBox.Items.Clear();
            foreach(ChartSchema s in schemes) {
                if(s.ChartUnit==Quote.QuoteUnit.Daily) {
                    fullIDs.Add(s.FullID);
                    _chartSchemaForScreeningResultActivationBox.Items.Add(s.description.ParseMandatoryString());
                    if(s.FullID==scheme_id)
                        selectedIndex = index;
                    index++;
                }
            }
            _dailyChartIDs = fullIDs.ToArray();
            _chartSchemaForScreeningResultActivationBox.SelectedIndex = selectedIndex;


            // The combo box index is the numeric value of the enum, so the item order must follow
            // AutoTradingDateDisplay. Condition is passed as the default for the parse.
            _autoTradingDateDisplayBox.SelectedIndex = (int)ParseUtil.ParseEnum<AutoTradingDateDisplay>(
                    f.ChildAt(pref.AutoTradingDateDisplayItem.PreferenceItem.Index).AsItem().AsString().Value, AutoTradingDateDisplay.Condition);


            if(!VelnonexVersionInfo.IsFXEdition) {
                _maximumDateLengthBox.Text = "" + f.ChildAt(pref.MaximumDailyDataLengthItem.Index).AsItem().AsInt().Value;
                _MMFQuoteAutoUpdateBox.Checked = f.ChildAt(pref.MMFQuoteAutoUpdateItem.Index).AsItem().AsBool().Value;
            }
            

        }
        /// <summary>
        /// Returns false without writing anything when the day count is not an integer. The chart
        /// ID is written only if an item is selected, so an unmatched stored ID survives a commit
        /// unchanged.
        /// </summary>
        public bool Commit(IPreferenceFolder f) {
            ScreeningPreferences pref = ScreeningPlugin.Instance.Preferences;
            if(!VelnonexVersionInfo.IsFXEdition) {
                int l;
                if(!int.TryParse(_maximumDateLengthBox.Text, out l)) {
                    BUtil.ShowWarningMessageBox(this, "数値を指定してください");
                    return false;
                }
                f.ChildAt(pref.MaximumDailyDataLengthItem.Index).AsItem().AsInt().Value = l;
                f.ChildAt(pref.MMFQuoteAutoUpdateItem.Index).AsItem().AsBool().Value = _MMFQuoteAutoUpdateBox.Checked;
            }

            // Casts the selected index back to the enum, mirroring the mapping in InitUI.
            f.ChildAt(pref.AutoTradingDateDisplayItem.PreferenceItem.Index).AsItem().AsString().Value = ((AutoTradingDateDisplay)_autoTradingDateDisplayBox.SelectedIndex).ToString();
            if(_chartSchemaForScreeningResultActivationBox.SelectedIndex>=0)
                f.ChildAt(pref.ChartSchemaForScreeningResultActivationItem.Index).AsItem().AsString().Value = _dailyChartIDs[_chartSchemaForScreeningResultActivationBox.SelectedIndex];
            return true;
        }
    }

    /// <summary>
    /// Modal dialog that builds the database on a worker thread. OnLoad starts the thread, progress
    /// is marshalled back to the UI thread, and the value -1 closes the dialog.
    /// </summary>
    internal class MMFQuoteBaseBuildingDialog : Form {
        ProgressBar _progBar;
        Button _cancelButton;

        Thread _thread;

        private delegate void ProgressDelegate(int prog);
        ProgressDelegate _progressDelegate;

        public MMFQuoteBaseBuildingDialog() {
            FormUtil.AdjustStyleForModalDialog(this);
            this.Text = "データ作成中";

            _progBar = new ProgressBar();
            _cancelButton = FormUtil.CreateCancelButton();
            _cancelButton.Click += new EventHandler(OnCancel);

            _progBar.Size = new Size(160, 19);
            _progBar.Location = new Point(4,4);
            _cancelButton.Location = new Point(_progBar.Right+4, _progBar.Top);

            ClientSize = new Size(_cancelButton.Right+4, 32);
            this.Controls.AddRange(new Control[]{_progBar, _cancelButton});


            _progressDelegate = new ProgressDelegate(OnProgress);
        }

        /// <summary>
        /// Aborts the worker and waits for it, then deletes the database file so no partial file is
        /// left behind.
        /// </summary>
        void OnCancel(object sender, System.EventArgs arg) {
            if(_thread!=null) {
                _thread.Abort();
                _thread.Join();
                //Delete mmf file
                string path = ScreeningPlugin.Instance.DailyDataBasePath;
                if(System.IO.File.Exists(path))
                    System.IO.File.Delete(path);
            }
        }

        /// <summary>
        /// The maximum of the bar is the count of all stocks, while progress counts only
        /// BasicStockProfile entries.
        /// </summary>
        protected override void OnLoad(EventArgs e) {
            base.OnLoad (e);
            _progBar.Maximum = VelnonexRoot.GlobalStockCollection.Count;
            _progBar.Value = 0;

            _thread = new Thread(new ThreadStart(BuildRoot));
            _thread.Start();
        }

        /// <summary>
        /// Closing for any reason stops the worker and waits for it, whether or not it has already
        /// finished.
        /// </summary>
        protected override void OnClosed(EventArgs e) {
            base.OnClosed (e);
            if(_thread!=null) {
                _thread.Abort();
                _thread.Join();
            }
        }

        /// <summary>
        /// Runs on the UI thread; -1 is the completion signal from BuildRoot.
        /// </summary>
        void OnProgress(int prog) {
            if(prog==-1)
                Close();
            else
                _progBar.Value = prog;
        }
        
        /// <summary>
        /// Runs on the worker thread. The daily file under DataHomeDir for each basic stock is
        /// appended to the builder, and progress is then reported synchronously. On success, the
        /// builder.Close call in the finally block writes the tag table.
        /// </summary>
        private void BuildRoot() {
            MMFQuoteBaseBuilder builder = null;
            System.IO.FileStream stream = null;

            try {
                builder = new MMFQuoteBaseBuilder(ScreeningPlugin.Instance.DailyDataBasePath, ScreeningPlugin.Instance.Preferences.MaximumDailyDataLength);
                
                int count = 0;
                foreach(AbstractStockProfile stock in VelnonexRoot.GlobalStockCollection) {
                    BasicStockProfile bs = stock as BasicStockProfile;
                    if(bs!=null) {
                        string path = ScreeningPlugin.Instance.VelnonexEnv.DataHomeDir + "daily\\" + bs.Code;
                        stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);

                        builder.AppendQuote(bs, stream);
                        stream.Close();
                        // Cleared so the finally block does not close the same stream a second
                        // time.
                        stream = null;
                        Invoke(_progressDelegate, new object[]{count++});
                    }
                }
                // Sent only after the loop finishes. After an exception or an abort, the catch
                // block skips this line. Not waited for: Close runs OnClosed, which joins this thread.
                BeginInvoke(_progressDelegate, new object[]{-1});
            }
            catch(ThreadAbortException) {
            }
            catch(System.Exception ex) {
                // Closes the builder and deletes its file; setting builder to null keeps the
                // finally block from closing it again.
                if(builder!=null) {
                    builder.Close();
                    builder = null;
                    string dbpath = ScreeningPlugin.Instance.DailyDataBasePath;
                    if(System.IO.File.Exists(dbpath))
                        System.IO.File.Delete(dbpath);
                }
                // The message box and Close are queued to the UI thread because this code runs on
                // the worker thread.
                BeginInvoke((MethodInvoker)delegate { BUtil.ShowWarningMessageBox(this, ex.Message); Close(); });
            }
            finally { //構築が中断されると中途半端なファイルが残ってしまう
                // After an abort, this still writes the tags for the stocks appended so far;
                // OnCancel then deletes the file.
                if(builder!=null)
                    builder.Close();
                if(stream!=null)
                    stream.Close();
            }
        }
    }
}
