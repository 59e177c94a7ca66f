using System.Drawing;
using Poderosa.Plugins;
using Poderosa.Preferences;

using Velnonex.Data;
using Velnonex.Values;
using Velnonex.Drawing;
using Velnonex.Environment;
using Velnonex.PointFigure;

namespace Velnonex.Chart {
	/// <summary>
	/// チャート関係の設定。フォルダ"cyritia.chart"で、描画設定はその下のフォルダになる。
	/// FixedPreferences.Chartとして登録され、InitializePreferenceの後でだけ値が読める。
	/// </summary>
	public class ChartPreferences : PreferenceSupplierImpl, IPreferenceChangeListener {
		private ChartDrawingSettings _chartDrawingSettings = new ChartDrawingSettings("chartDrawing");
		private CurrentPriceInfoGraphicsSettings _currentPriceInfoGraphicsSettings = new CurrentPriceInfoGraphicsSettings("currentPriceInfoDrawing");
		private ItaGraphicsSettings _itaGraphicsSettings = new ItaGraphicsSettings("itaDrawing");
		private TickGraphicsSettings _tickGraphicsSettings = new TickGraphicsSettings("tickDrawing");
		private IndicatorFigureDrawingSettings _indicatorFigureDrawingSettings = new IndicatorFigureDrawingSettings("indicatorFigureDrawing");
		private RealTimeChartViewSettings _realTimeChartViewSettings = new RealTimeChartViewSettings("realTimeChartView");
		private StaticChartViewSettings _staticChartViewSettings = new StaticChartViewSettings("staticChartView");
		private PFDrawingSettings _pointAndFigureDrawingSettings = new PFDrawingSettings("pointAndFigureDrawing");
		private MultipleIndicatorEditorSettings _multipleIndicatorEditorSettings = new MultipleIndicatorEditorSettings("multipleIndicatorEditor");

		private EnumPreferenceItem<ColorScheme> _colorScheme;
		private EnumPreferenceItem<AskBid> _askBidPriceMode;
		private EnumPreferenceItem<SplitReflection> _reflectSplit;
		private EnumPreferenceItem<MouseWheelAction> _mouseWheelOnChart;
		private EnumPreferenceItem<UpDownKeyAction> _upDownKeyAction;
		private EnumPreferenceItem<EveningSessionAware> _eveningSessionAware;
		private IBoolPreferenceItem _enableChartAnimation, _enablePriceInfoAnimation, _enableItaDiff, _enableFigureBoardAnimation;
		private IIntPreferenceItem _concatinateFutureCount;
		private DynamicPreference _userOperation = new DynamicPreference("cyritia.chart.userOperation");

		public ChartPreferences() : base("cyritia.chart") {
		}

		public override void InitializePreference(IPreferenceBuilder builder, IPreferenceFolder folder) {
			_colorScheme = new EnumPreferenceItem<ColorScheme>(builder.DefineStringValue(folder, "colorScheme", ColorScheme.Black.ToString(), null), ColorScheme.Black);
			_askBidPriceMode = new EnumPreferenceItem<AskBid>(builder.DefineStringValue(folder, "askBidPriceMode", AskBid.Mid.ToString(), null), AskBid.Mid);
			_reflectSplit = new EnumPreferenceItem<SplitReflection>(builder.DefineStringValue(folder, "reflectSplit", SplitReflection.Both.ToString(), null), SplitReflection.Both);
			_mouseWheelOnChart = new EnumPreferenceItem<MouseWheelAction>(builder.DefineStringValue(folder, "mouseWheelOnChart", MouseWheelAction.Scroll.ToString(), null), MouseWheelAction.Scroll);
			_upDownKeyAction = new EnumPreferenceItem<UpDownKeyAction>(builder.DefineStringValue(folder, "upDownKeyAction", UpDownKeyAction.SwitchStock.ToString(), null), UpDownKeyAction.SwitchStock);
			_eveningSessionAware = new EnumPreferenceItem<EveningSessionAware>(builder.DefineStringValue(folder, "eveningSessionAware", EveningSessionAware.Default.ToString(), null), EveningSessionAware.Default);
			_enableChartAnimation = builder.DefineBoolValue(folder, "enableChartAnimation", true, null);
			_enablePriceInfoAnimation = builder.DefineBoolValue(folder, "enablePriceInfoAnimation", true, null);
			_enableItaDiff = builder.DefineBoolValue(folder, "enableItaDiff", true, null);
			_enableFigureBoardAnimation = builder.DefineBoolValue(folder, "enableFigureBoardAnimation", true, null);
			_concatinateFutureCount = builder.DefineIntValue(folder, "concatinateFutureCount", 3, null);
			_userOperation.InitializePreference(builder, builder.DefineFolder(folder, "userOperation"));

			_chartDrawingSettings.Define(builder, folder);
			_currentPriceInfoGraphicsSettings.Define(builder, folder);
			_itaGraphicsSettings.Define(builder, folder);
			_tickGraphicsSettings.Define(builder, folder);
			_indicatorFigureDrawingSettings.Define(builder, folder);
			_realTimeChartViewSettings.Define(builder, folder);
			_staticChartViewSettings.Define(builder, folder);
			_pointAndFigureDrawingSettings.Define(builder, folder);
			_multipleIndicatorEditorSettings.Define(builder, folder);
			folder.AddChangeListener(this);
		}

		//オプションダイアログで変わった描画設定を読み直し、開いているチャートをすべて描き直す
		public void OnPreferenceImport(IPreferenceFolder oldvalues, IPreferenceFolder newvalues) {
			foreach (DrawingSettingsBase s in new DrawingSettingsBase[] { _chartDrawingSettings, _currentPriceInfoGraphicsSettings, _itaGraphicsSettings, _tickGraphicsSettings, _indicatorFigureDrawingSettings, _realTimeChartViewSettings, _staticChartViewSettings, _pointAndFigureDrawingSettings, _multipleIndicatorEditorSettings })
				s.Refresh();
			ChartPreferenceUpdateInfo info = new ChartPreferenceUpdateInfo();
			info.UpdatedAllSchema = true;
			info.UpdatedAllIndicators = true;
			if (VelnonexPlugin.Instance!=null)
				VelnonexPlugin.Instance.Commands.ReloadPreference.InternalExecute(null, info);
		}

		public ChartDrawingSettings ChartDrawingSettings { get { return _chartDrawingSettings; } }
		public CurrentPriceInfoGraphicsSettings CurrentPriceInfoGraphicsSettings { get { return _currentPriceInfoGraphicsSettings; } }
		public ItaGraphicsSettings ItaGraphicsSettings { get { return _itaGraphicsSettings; } }
		public TickGraphicsSettings TickGraphicsSettings { get { return _tickGraphicsSettings; } }
		public IndicatorFigureDrawingSettings IndicatorFigureDrawingSettings { get { return _indicatorFigureDrawingSettings; } }
		public RealTimeChartViewSettings RealTimeChartViewSettings { get { return _realTimeChartViewSettings; } }
		public StaticChartViewSettings StaticChartViewSettings { get { return _staticChartViewSettings; } }
		public PFDrawingSettings PointAndFigureDrawingSettings { get { return _pointAndFigureDrawingSettings; } }
		public MultipleIndicatorEditorSettings MultipleIndicatorEditorSettings { get { return _multipleIndicatorEditorSettings; } }

		public EnumPreferenceItem<ColorScheme> ColorSchemeItem { get { return _colorScheme; } }
		public AskBid AskBidPriceMode { get { return _askBidPriceMode.Value; } }
		public EnumPreferenceItem<AskBid> AskBidPriceModeItem { get { return _askBidPriceMode; } }
		public SplitReflection ReflectSplit {
			get { return _reflectSplit.Value; }
			set { _reflectSplit.Value = value; }
		}
		public MouseWheelAction MouseWheelOnChart {
			get { return _mouseWheelOnChart.Value; }
			set { _mouseWheelOnChart.Value = value; }
		}
		public UpDownKeyAction UpDownKeyAction {
			get { return _upDownKeyAction.Value; }
			set { _upDownKeyAction.Value = value; }
		}
		public EveningSessionAware EveningSessionAware { get { return _eveningSessionAware.Value; } }
		public bool EnableChartAnimation { get { return _enableChartAnimation.Value; } }
		public bool EnablePriceInfoAnimation { get { return _enablePriceInfoAnimation.Value; } }
		public IBoolPreferenceItem EnablePriceInfoAnimationItem { get { return _enablePriceInfoAnimation; } }
		public bool EnableItaDiff { get { return _enableItaDiff.Value; } }
		public IBoolPreferenceItem EnableItaDiffItem { get { return _enableItaDiff; } }
		public bool EnableFigureBoardAnimation { get { return _enableFigureBoardAnimation.Value; } }
		public int ConcatinateFutureCount { get { return _concatinateFutureCount.Value; } }
		//銘柄ごとのトレンドラインなど、ユーザ操作の結果を残す
		public DynamicPreference UserOperation { get { return _userOperation; } }

		//配色(ColorScheme)で決まる背景と文字の色
		public Color DefaultBackColor {
			get { return _colorScheme.Value==ColorScheme.Black? Color.Black : Color.White; }
		}
		public Brush DefaultForeBrush {
			get { return _colorScheme.Value==ColorScheme.Black? Brushes.White : Brushes.Black; }
		}
	}
}
