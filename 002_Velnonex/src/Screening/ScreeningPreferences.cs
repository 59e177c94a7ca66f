/*
 * Defines thirteen preference items in its folder and exposes each one through typed properties.
 * The two enum settings are stored as strings and wrapped in EnumPreferenceItem together with a
 * default member. Some settings are read-only values paired with an Item accessor that exposes the
 * item itself. Others have setters that write straight through to the item. The listener and
 * disposal members are empty, because every property reads the item's Value at call time and
 * nothing is cached here.
 */
using Poderosa.Preferences;
using Poderosa.Plugins;
using Velnonex.Environment;

namespace Velnonex.Screening {
    /// <summary>
    /// Supplies the screening and automatic-trading settings under the "cyritia.screening" folder.
    /// Every item is created in InitializePreference, so the properties throw
    /// NullReferenceException if read before it has run.
    /// </summary>
    public class ScreeningPreferences : PreferenceSupplierImpl, IPreferenceChangeListener {
        private IIntPreferenceItem _maximumDailyDataLength;
        private EnumPreferenceItem<AutoTradingDateDisplay> _autotradingDateDisplay;
        private EnumPreferenceItem<Velnonex.Chart.MouseWheelAction> _mouseWheelOnResultPane;
        private IStringPreferenceItem _lastExecutedScreening;
        private IStringPreferenceItem _lastExecutedAutoTrading;
        private IBoolPreferenceItem _MMFQuoteAutoUpdate;
        private IBoolPreferenceItem _enableAutoTradingVerboseLog;
        private IStringPreferenceItem _autoTradingVerboseLogFileName;
        private IBoolPreferenceItem _autoTradingVerboseLogImmediatelyOpen;
        private IIntPreferenceItem _signalCountBoxIndex;
        private IStringPreferenceItem _chartSchemaForScreeningResultActivation;
        private IStringPreferenceItem _jaldelioScreeningDateList;
        private IBoolPreferenceItem _showAutoTradingIsForExperts;
        public ScreeningPreferences()
            : base("cyritia.screening") {
        }
        public void RegisterExtension(Poderosa.Plugins.IExtensionPoint pt) {
            // Registers this object itself as the extension on the given point.
            pt.RegisterExtension(this);
        }
        public override void InitializePreference(IPreferenceBuilder builder, IPreferenceFolder folder) {
            // Each Define call takes the folder, the key, the default and a trailing null. The
            // defaults are 2000 for maximumDailyDataLength and 2 for signalCountBoxIndex.
            // enableAutoTradingVerboseLog, autoTradingVerboseLogImmediatelyOpen and
            // MMFQuoteAutoUpdate default to false, and showAutoTradingIsForExperts defaults to
            // true.
            _maximumDailyDataLength = builder.DefineIntValue(folder, "maximumDailyDataLength", 2000, null);
            // The string item's default is the enum member's ToString name, so the stored text
            // matches the member that is passed as the wrapper's default.
            _autotradingDateDisplay = new EnumPreferenceItem<AutoTradingDateDisplay>(builder.DefineStringValue(folder, "autotradingDateDisplay", AutoTradingDateDisplay.Condition.ToString(), null), AutoTradingDateDisplay.Condition);
            _mouseWheelOnResultPane = new EnumPreferenceItem<Velnonex.Chart.MouseWheelAction>(builder.DefineStringValue(folder, "mouseWheelOnResultPane", Velnonex.Chart.MouseWheelAction.Scroll.ToString(), null), Velnonex.Chart.MouseWheelAction.Scroll);
            _lastExecutedScreening = builder.DefineStringValue(folder, "lastExecutedScreening", "", null);
            _lastExecutedAutoTrading = builder.DefineStringValue(folder, "lastExecutedAutoTrading", "", null);
            // The default schema name is chosen from VelnonexVersionInfo.IsCentralRennemexGroup
            // once, when the item is defined. The chosen string is passed by value, so a later
            // change to that flag does not alter the registered default.
            _chartSchemaForScreeningResultActivation = builder.DefineStringValue(folder, "chartSchemaForScreeningResultActivation", VelnonexVersionInfo.IsCentralRennemexGroup ? "central-rennemex.daily-default" : "cyritia.daily-default", null);
            _enableAutoTradingVerboseLog = builder.DefineBoolValue(folder, "enableAutoTradingVerboseLog", false, null);
            _autoTradingVerboseLogFileName = builder.DefineStringValue(folder, "autoTradingVerboseLogFileName", "", null);
            _autoTradingVerboseLogImmediatelyOpen = builder.DefineBoolValue(folder, "autoTradingVerboseLogImmediatelyOpen", false, null);
            _signalCountBoxIndex = builder.DefineIntValue(folder, "signalCountBoxIndex", 2, null);
            _MMFQuoteAutoUpdate = builder.DefineBoolValue(folder, "MMFQuoteAutoUpdate", false, null);
            _showAutoTradingIsForExperts = builder.DefineBoolValue(folder, "showAutoTradingIsForExperts", true, null);
            _jaldelioScreeningDateList = builder.DefineStringValue(folder, "jaldelioScreeningDateList", "", null);
        }

        /// <summary>
        /// Nothing needs refreshing after an import, because no field holds a copy of a value;
        /// every property asks its item each time.
        /// </summary>
        public void OnPreferenceImport(IPreferenceFolder oldvalues, IPreferenceFolder newvalues) {
        }

        public void OnPreferenceImportFinish() {

        }

        /// <summary>
        /// Nothing to reload, for the same reason: values are always read live from the items.
        /// </summary>
        public void ReloadPreference() {
        }
        public void Dispose() {
        }

        public int MaximumDailyDataLength {
            get {
                return _maximumDailyDataLength.Value;
            }
        }
        /// <summary>
        /// Exposes the item itself so callers can read or change it directly, since
        /// MaximumDailyDataLength has no setter.
        /// </summary>
        public IIntPreferenceItem MaximumDailyDataLengthItem {
            get {
                return _maximumDailyDataLength;
            }
        }
        public AutoTradingDateDisplay AutoTradingDateDisplay {
            get {
                return _autotradingDateDisplay.Value;
            }
        }
        /// <summary>
        /// Returns the enum wrapper, whereas MouseWheelOnResultPaneItem returns the underlying
        /// string item through PreferenceItem.
        /// </summary>
        public EnumPreferenceItem<AutoTradingDateDisplay> AutoTradingDateDisplayItem {
            get {
                return _autotradingDateDisplay;
            }
        }
        public Velnonex.Chart.MouseWheelAction MouseWheelOnResultPane {
            get {
                return _mouseWheelOnResultPane.Value;
            }
        }
        /// <summary>
        /// Gives the raw string item rather than the wrapper, so readers of this item see the
        /// stored member name and not the enum value.
        /// </summary>
        public IStringPreferenceItem MouseWheelOnResultPaneItem {
            get {
                return _mouseWheelOnResultPane.PreferenceItem;
            }
        }
        /// <summary>
        /// Both the getter and the setter go to the item, so a value set here is what the next
        /// reader of the item sees.
        /// </summary>
        public string LastExecutedScreening {
            get {
                return _lastExecutedScreening.Value;
            }
            set {
                _lastExecutedScreening.Value = value;
            }
        }
        public string LastExecutedAutoTrading {
            get {
                return _lastExecutedAutoTrading.Value;
            }
            set {
                _lastExecutedAutoTrading.Value = value;
            }
        }
        public IStringPreferenceItem ChartSchemaForScreeningResultActivationItem {
            get {
                return _chartSchemaForScreeningResultActivation;
            }
        }
        public string ChartSchemaForScreeningResultActivation {
            get {
                return _chartSchemaForScreeningResultActivation.Value;
            }
        }
        public bool EnableAutoTradingVerboseLog {
            get {
                return _enableAutoTradingVerboseLog.Value;
            }
            set {
                _enableAutoTradingVerboseLog.Value = value;
            }
        }
        public string AutoTradingVerboseLogFileName {
            get {
                return _autoTradingVerboseLogFileName.Value;
            }
            set {
                _autoTradingVerboseLogFileName.Value = value;
            }
        }
        public bool AutoTradingVerboseLogImmediatelyOpen {
            get {
                return _autoTradingVerboseLogImmediatelyOpen.Value;
            }
            set {
                _autoTradingVerboseLogImmediatelyOpen.Value = value;
            }
        }
        public string JaldelioScreeningDateList {
            get {
                return _jaldelioScreeningDateList.Value;
            }
            set {
                _jaldelioScreeningDateList.Value = value;
            }
        }

        /// <summary>
        /// Holds an int index with default 2. No range check is made here, so callers must keep it
        /// valid for whatever list it indexes.
        /// </summary>
        public int SignalCountBoxIndex {
            get {
                return _signalCountBoxIndex.Value;
            }
            set {
                _signalCountBoxIndex.Value = value;
            }
        }
        /// <summary>
        /// Read-only here, so changes go through MMFQuoteAutoUpdateItem.
        /// </summary>
        public bool MMFQuoteAutoUpdate {
            get {
                return _MMFQuoteAutoUpdate.Value;
            }
        }
        public IBoolPreferenceItem MMFQuoteAutoUpdateItem {
            get {
                return _MMFQuoteAutoUpdate;
            }
        }
        /// <summary>
        /// Defaults to true, and the setter writes straight to the item.
        /// </summary>
        public bool ShowAutoTradingIsForExperts {
            get {
                return _showAutoTradingIsForExperts.Value;
            }
            set {
                _showAutoTradingIsForExperts.Value = value;
            }
        }
    }
}
