/*
 * Defines the realtime rate board's four persisted settings in the plugin's preference folder. It
 * exposes them both as typed values and as the underlying items, whose indexes the option panel
 * uses to find the matching folder children.
 */
using Velnonex.Chart;

using Poderosa.Preferences;
using Poderosa.Protocols;
using Poderosa.Usability;
using Poderosa;

namespace Velnonex.FigureBoard {
	public class FXFigureBoardPreference : IPreferenceSupplier {
		private IStringPreferenceItem _fxfbStockList;
		private IBoolPreferenceItem _showSwapRollDate;
		private IIntPreferenceItem _imageWidth;
		private EnumPreferenceItem<RelativeChartPivot> _chartPivot;

		public string PreferenceID {
			get {
				return FXFigureBoardPlugin.PLUGIN_ID;
			}
		}

		public void InitializePreference(IPreferenceBuilder builder, IPreferenceFolder folder) {
			// Defaults are a comma-separated list of ten pairs, swap roll date shown, width 150
			// (the middle size in the option panel), and pivot End. Every property below is
			// unusable until this method has run.
			_fxfbStockList = builder.DefineStringValue(folder, "FXFBStockList", "USDJPY,EURJPY,GBPJPY,AUDJPY,NZDJPY,ZARJPY,EURUSD,GBPUSD,AUDUSD,NZDUSD", null);
			_showSwapRollDate = builder.DefineBoolValue(folder, "showSwapRollDate", true, null);
			_imageWidth = builder.DefineIntValue(folder, "imageWidth", 150, null);
			// The pivot is stored as the enum's name in a string item and wrapped by
			// EnumPreferenceItem, with End as its fallback value.
			_chartPivot = new EnumPreferenceItem<RelativeChartPivot>(builder.DefineStringValue(folder, "relativeChartPivot", RelativeChartPivot.End.ToString(), null), RelativeChartPivot.End);
		}

		public object QueryAdapter(IPreferenceFolder folder, System.Type type) {
			return null;
		}

		/// <summary>
		/// No validation is done, so any stored value is accepted.
		/// </summary>
		public void ValidateFolder(IPreferenceFolder folder, IPreferenceValidationResult output) {
		}

		public IAdaptable GetAdapter(System.Type adapter) {
			return BUtil.DefaultGetAdapter(this, adapter);
		}

		public string FXFBStockList {
			get {
				return _fxfbStockList.Value;
			}
			set {
				_fxfbStockList.Value = value;
			}
		}

		public bool ShowSwapRollDate {
			get {
				return _showSwapRollDate.Value;
			}
		}
		public IBoolPreferenceItem ShowSwapRollDateItem {
			get {
				return _showSwapRollDate;
			}
		}

		public IIntPreferenceItem ImageWidthItem {
			get {
				return _imageWidth;
			}
		}

		public int ImageWidth {
			get {
				return _imageWidth.Value;
			}
			set {
				_imageWidth.Value = value;
			}
		}

		public EnumPreferenceItem<RelativeChartPivot> RelativeChartPivotItem {
			get {
				return _chartPivot;
			}
		}

		public RelativeChartPivot RelativeChartPivot {
			get {
				return _chartPivot.Value;
			}
			set {
				_chartPivot.Value = value;
			}
		}
	}
}
