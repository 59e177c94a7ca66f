/*
 * Acts as a static registry for the domain layer: Init builds one instance of each data provider,
 * time and subscriber service, preference store, icon set and bookmark feature, and the static
 * properties hand out those shared instances. Each field-backed property returns null until Init
 * has run, and Terminate reads the parameters Init stored, so it must come after Init.
 * VelnonexEnvironmentParam carries the startup switches that decide which timers and engines Init
 * starts and which of them Terminate stops, with presets for unit tests, development,
 * demonstration and release.
 */
using System.Windows.Forms;

using Velnonex.Environment;
using Velnonex.Bookmark;
using Velnonex.Data;
using Velnonex.Forms;
using Velnonex.Ordering;
using Velnonex.Values;

namespace Velnonex {
    /// <summary>
    /// Velnonexのドメイン層のルートを提供します
    /// </summary>
    public static class VelnonexRoot {
        private static VelnonexEnvironmentParam _envParam;
        private static VelnonexPathInfo _pathInfo;

        private static IntraDayTradeProvider _intraDayTradeProvider;
        private static LightIntraDayTradeProvider _lightIntraDayTradeProvider;
        private static RealtimeItaProvider _itaProvider;
        private static DateBasedQuoteProvider _dailyQuoteProvider;
        private static HourlyBasedQuoteProvider _hourlyQuoteProvider;
        private static MonthlyBasedQuoteProvider _monthlyQuoteProvider;

        private static OrderDataProvider _orderDataProvider;
        
        private static DataSourceHost _dataSourceHost;
        private static GlobalStockCollection _globalStocks;
        private static TimeManager _timeManager;
        private static DataSubscriberManager _dataSubscriberManager;

        private static ValueSystemRoot _functionLib;
        private static SchemaRoot _schema;

        private static FixedPreferences _fixedPreference;
        private static DynamicPreference _extensionKitPreference;

        private static BookmarkFeature _bookmark;

        private static VelnonexIcons _commonIcons;

        private static UIError _UIError;


        ///<summary>Velnonexを初期化する。VelnonexPlugin#Initialize()で呼ばれる</summary>
        public static void Init(VelnonexEnvironmentParam env_param) {
            //Poderosaへのマッピング
            Poderosa.RuntimeUtil.messageBoxTitle = VelnonexVersionInfo.APPLICATION_CAPTION;
            // This gives Poderosa's message box title and window title the Velnonex caption.
            Poderosa.Forms.WindowManagerConstants.APPLICATION_TITLE = VelnonexVersionInfo.APPLICATION_CAPTION;

            // env_param must not be null: the timer and subscriber switches below and Terminate
            // all read it.
            _envParam = env_param;
            // The VelnonexPathInfo constructor creates the user data folder if it is absent.
            _pathInfo = new VelnonexPathInfo();
            _intraDayTradeProvider = new IntraDayTradeProvider();
            _lightIntraDayTradeProvider = new LightIntraDayTradeProvider();
            _orderDataProvider = new OrderDataProvider();
            _itaProvider = new RealtimeItaProvider();
            _dailyQuoteProvider = new DateBasedQuoteProvider();
            _hourlyQuoteProvider = new HourlyBasedQuoteProvider();
            _monthlyQuoteProvider = new MonthlyBasedQuoteProvider();
            _schema = new SchemaRoot();
            _globalStocks = new GlobalStockCollection();
            _dataSourceHost = new DataSourceHost();
            _timeManager = new TimeManager();
            _dataSubscriberManager = new DataSubscriberManager();
            _functionLib = new ValueSystemRoot();
            _fixedPreference = new FixedPreferences();
            _extensionKitPreference = new DynamicPreference("extensionKitConfig");
            // Creating VelnonexIcons also registers it as the tooltip image provider.
            _commonIcons = new VelnonexIcons();
            _bookmark = new BookmarkFeature();
            _UIError = new UIError();

            // Local data mode and minutely tick mode are chosen independently; both can be on
            // together, though no preset below sets both.
            if (_envParam.RUN_LOCAL_TIMER) {
                _timeManager.StartLocalDataMode(new BTime(9, 0, 0), 6, 10.0);
            }
            if (_envParam.RUN_SECONDLY_TIMER) {
                _timeManager.InitMinutelyTickMode();
            }

            //DataSubscriberManagerは、今のところTimeManagerに依存する
            if (_envParam.RUN_DATA_SUBSCRIBER_ENGINE) {
                // Start runs before the listener is registered, so every tick delivered to
                // ReserveExecByTime finds a started manager.
                _dataSubscriberManager.Start();
                _timeManager.SetLastListener(new TimeManager.Tick(_dataSubscriberManager.ReserveExecByTime));
            }
        }

        /// <summary>Velnonexを終了する。データソースのログアウトなどはこのタイミングで行われる（UISystemの終了はPoderosaのアダプタ呼び出しによって行われる）</summary>
        public static void Terminate() {
            //TimerManagerを終わらせてからDataProviderを終了していかないと、TimerManagerを終らせる段になって実行が走ることがあって危険
            if (_envParam.RUN_LOCAL_TIMER) _timeManager.StopTimer();
            // Subscribers are shut down before the data source logs out; Logout is called whatever
            // the parameters say.
            if (_envParam.RUN_DATA_SUBSCRIBER_ENGINE) _dataSubscriberManager.Terminate();
            _dataSourceHost.Logout();
        }

        public static void ExitApplication() {
            // Delegates to Poderosa's application object; this method does not call Terminate
            // itself.
            VelnonexPlugin.Instance.PoderosaApplication.ExitApplication();
        }

        public static VelnonexEnvironmentParam EnvironmentParam {
            get {
                return _envParam;
            }
        }

        public static IntraDayTradeProvider IntraDayTradeProvider {
            get {
                return _intraDayTradeProvider;
            }
        }

        public static LightIntraDayTradeProvider LightIntraDayTradeProvider {
            get {
                return _lightIntraDayTradeProvider;
            }
        }

        public static RealtimeItaProvider ItaProvider {
            get {
                return _itaProvider;
            }
        }

        public static DateBasedQuoteProvider DateBasedQuoteProvider {
            get {
                return _dailyQuoteProvider;
            }
        }
        public static HourlyBasedQuoteProvider HourlyBasedQuoteProvider {
            get {
                return _hourlyQuoteProvider;
            }
        }
        public static MonthlyBasedQuoteProvider MonthlyBasedQuoteProvider
        {
            get
            {
                return _monthlyQuoteProvider;
            }
        }

        public static OrderDataProvider OrderDataProvider {
            get {
                return _orderDataProvider;
            }
        }

        public static GlobalStockCollection GlobalStockCollection {
            get {
                return _globalStocks;
            }
        }

        ///<summary>現在のデータソースを提供するオブジェクト</summary>
        public static DataSourceHost DataSourceHost {
            get {
                return _dataSourceHost;
            }
        }

        ///<summary>現在の時間を提供するオブジェクト</summary>
        public static TimeManager TimeManager {
            get {
                return _timeManager;
            }
        }

        ///<summary>IDataSubscriberを管理する</summary>
        public static DataSubscriberManager DataSubscriberManager {
            get {
                return _dataSubscriberManager;
            }
        }

        ///<summary>Velnonexで利用可能な関数のライブラリ</summary>
        public static ValueSystemRoot Functions {
            get {
                return _functionLib;
            }
        }

        public static SchemaRoot SchemaRoot {
            get {
                return _schema;
            }
        }

        ///<summary>静的なオプション群</summary>
        public static FixedPreferences FixedPreferences {
            get {
                return _fixedPreference;
            }
        }

        ///<summary>拡張キット向けの動的な設定</summary>
        public static DynamicPreference ExtensionKitPreference {
            get {
                return _extensionKitPreference;
            }
        }

        ///<summary>Velnonexの内蔵アイコン。Poderosaのアイコンは用途別に複数提供しているが、Velnonexレベルの汎用アイコンはつぎのオブジェクトを使う</summary>
        public static VelnonexIcons CommonIcons {
            get {
                return _commonIcons;
            }
        }

        ///<summary>UI処理を行うウィンドウへの参照。Poderosaのメインウィンドウを返す</summary>
        public static Control MainThreadControl {
            get {
                // Read from the plugin on every call rather than stored by Init; the as cast
                // yields null when the main window is not a Control.
                return VelnonexPlugin.Instance.MainWindow as Control;
            }
        }

        ///<summary>ファイルシステム上の重要なパスを取得するオブジェクト</summary>
        public static VelnonexPathInfo PathInfo {
            get {
                return _pathInfo;
            }
        }

        ///<summary>ブックマーク</summary>
        public static BookmarkFeature Bookmark
        {
            get
            {
                return _bookmark;
            }
        }

        ///<summary>UIError</summary>
        public static UIError UIError {
            get {
                return _UIError;
            }
        }

        public static void ReplaceSchemaRoot(SchemaRoot root) {
            // Later SchemaRoot reads get the new schema; code that kept the previous object goes
            // on using it.
            _schema = root;
        }
    }

    ///<summary>起動時のパラメータ</summary>
    public class VelnonexEnvironmentParam {
        /// <summary>
        /// Fields are public and mutable; each preset method overwrites all seven, so values set
        /// before calling one are lost.
        /// </summary>
        public int UNITTEST_STOCK_COUNT;
        public bool USE_DEMONSTRATION_STOCKS;
        public bool USE_EXTENSION_FILE;

        /// <summary>
        /// When set, Init starts the data subscriber engine and hooks it to the time manager, and
        /// Terminate shuts it down.
        /// </summary>
        public bool RUN_DATA_SUBSCRIBER_ENGINE;
        /// <summary>
        /// Selects local data mode in Init and is the only switch that makes Terminate stop the
        /// timer.
        /// </summary>
        public bool RUN_LOCAL_TIMER;
        public bool RUN_SECONDLY_TIMER;

        /// <summary>
        /// Only SetupForRelease sets this to true.
        /// </summary>
        public bool SAVE_PREFERENCE;

        /// <summary>
        /// Turns off every engine and timer, so Init builds the objects but starts nothing.
        /// </summary>
        public void SetupForUnitTest() {
            this.UNITTEST_STOCK_COUNT = 0;
            this.USE_DEMONSTRATION_STOCKS = false;
            this.USE_EXTENSION_FILE = false;
            this.SAVE_PREFERENCE = false;
            this.RUN_LOCAL_TIMER = false;
            this.RUN_SECONDLY_TIMER = false;
            this.RUN_DATA_SUBSCRIBER_ENGINE = false;
        }
        public void SetupForDevelopment() {
            this.UNITTEST_STOCK_COUNT = 0;
            this.USE_DEMONSTRATION_STOCKS = false;
            this.USE_EXTENSION_FILE = true;
            this.SAVE_PREFERENCE = false;
            this.RUN_LOCAL_TIMER = false;
            // Minutely tick mode is on only for the HatchukunTX edition, here and in
            // SetupForRelease.
            this.RUN_SECONDLY_TIMER = VelnonexVersionInfo.EDITION==VelnonexEditions.HatchukunTX;
            this.RUN_DATA_SUBSCRIBER_ENGINE = true;
        }
        public void SetupForDemonstration() {
            this.UNITTEST_STOCK_COUNT = 0;
            this.USE_DEMONSTRATION_STOCKS = true;
            this.USE_EXTENSION_FILE = true;
            this.SAVE_PREFERENCE = false;
            // Demonstration is the only preset that runs the local timer and uses demonstration
            // stocks, and it does not save preferences.
            this.RUN_LOCAL_TIMER = true;
            this.RUN_SECONDLY_TIMER = false;
            this.RUN_DATA_SUBSCRIBER_ENGINE = true;
        }
        public void SetupForRelease() {
            this.UNITTEST_STOCK_COUNT = 0;
            this.USE_DEMONSTRATION_STOCKS = false;
            this.USE_EXTENSION_FILE = true;
            // Release differs from development only in saving preferences.
            this.SAVE_PREFERENCE = true;
            this.RUN_LOCAL_TIMER = false;
            this.RUN_SECONDLY_TIMER = VelnonexVersionInfo.EDITION == VelnonexEditions.HatchukunTX;
            this.RUN_DATA_SUBSCRIBER_ENGINE = true;
        }

    }
}
