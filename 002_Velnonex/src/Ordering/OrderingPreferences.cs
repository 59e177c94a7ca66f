using System;
using Poderosa.Preferences;

namespace Velnonex.Ordering {
	/// <summary>
	/// The ordering options, kept in the preference folder "cyritia.ordering" (FixedPreferences
	/// registers it). The option pages edit the items by their Index in the folder; the drawing
	/// settings are child folders.
	/// </summary>
	public class OrderingPreferences : PreferenceSupplierImpl {
		public const string PREFERENCE_ID = "cyritia.ordering";

		private IBoolPreferenceItem _showOrderConfirmDialog;
		private IBoolPreferenceItem _showTradeNotification;
		private IBoolPreferenceItem _showSuccessfulOrderMessage;
		private IBoolPreferenceItem _askPriceDragDropOrder;
		private IBoolPreferenceItem _closeFormOnOrder;
		private EnumPreferenceItem<OrderFormStyle> _orderFormStyle;
		private IStringPreferenceItem _tradeSoundFile;
		private IBoolPreferenceItem _positionRefreshByTrade;
		private IBoolPreferenceItem _showMultipleCreditCloseWarning;
		private IBoolPreferenceItem _halfTransparentView;
		private IIntPreferenceItem _maxTradeElementForToolTip;
		private EnumPreferenceItem<PartialTradeDisplay> _partialTradeDisplay;
		private IIntPreferenceItem _orderListSortOption;
		private IIntPreferenceItem _positionListSortOption;
		private IStringPreferenceItem _orderListHiddenColumns;
		private IStringPreferenceItem _positionListHiddenColumns;
		private OrderConfirmDrawingSettings _orderConfirmDrawingSettings;
		private TradeOrderListDrawingSettings _orderListDrawingSettings;
		private PositionListDrawingSettings _positionListDrawingSettings;

		public OrderingPreferences() : base(PREFERENCE_ID) {
			_orderConfirmDrawingSettings = new OrderConfirmDrawingSettings("orderConfirmDrawing");
			_orderListDrawingSettings = new TradeOrderListDrawingSettings("orderListDrawing");
			_positionListDrawingSettings = new PositionListDrawingSettings("positionListDrawing");
		}

		public override void InitializePreference(IPreferenceBuilder builder, IPreferenceFolder folder) {
			_showOrderConfirmDialog = builder.DefineBoolValue(folder, "showOrderConfirmDialog", true, null);
			_showTradeNotification = builder.DefineBoolValue(folder, "showTradeNotification", true, null);
			_showSuccessfulOrderMessage = builder.DefineBoolValue(folder, "showSuccessfulOrderMessage", true, null);
			_askPriceDragDropOrder = builder.DefineBoolValue(folder, "askPriceDragDropOrder", true, null);
			_closeFormOnOrder = builder.DefineBoolValue(folder, "closeFormOnOrder", true, null);
			_orderFormStyle = new EnumPreferenceItem<OrderFormStyle>(builder.DefineStringValue(folder, "orderFormStyle", OrderFormStyle.Owned.ToString(), null), OrderFormStyle.Owned);
			// a wav file, relative to FixedPreferences.SoundDir
			_tradeSoundFile = builder.DefineStringValue(folder, "tradeSoundFile", "", null);
			_positionRefreshByTrade = builder.DefineBoolValue(folder, "positionRefreshByTrade", true, null);
			_showMultipleCreditCloseWarning = builder.DefineBoolValue(folder, "showMultipleCreditCloseWarning", true, null);
			_halfTransparentView = builder.DefineBoolValue(folder, "halfTransparentView", false, null);
			_maxTradeElementForToolTip = builder.DefineIntValue(folder, "maxTradeElementForToolTip", 10, null);
			_partialTradeDisplay = new EnumPreferenceItem<PartialTradeDisplay>(builder.DefineStringValue(folder, "partialTradeDisplay", PartialTradeDisplay.ShowTradedPart.ToString(), null), PartialTradeDisplay.ShowTradedPart);
			_orderListSortOption = builder.DefineIntValue(folder, "orderListSortOption", 0, null);
			_positionListSortOption = builder.DefineIntValue(folder, "positionListSortOption", 0, null);
			// hidden list columns, as VelnonexListControl.FormatHiddenColumns writes them
			_orderListHiddenColumns = builder.DefineStringValue(folder, "orderListHiddenColumns", "", null);
			_positionListHiddenColumns = builder.DefineStringValue(folder, "positionListHiddenColumns", "", null);
			_orderConfirmDrawingSettings.Define(builder, folder);
			_orderListDrawingSettings.Define(builder, folder);
			_positionListDrawingSettings.Define(builder, folder);
		}

		public bool ShowOrderConfirmDialog {
			get { return _showOrderConfirmDialog.Value; }
			set { _showOrderConfirmDialog.Value = value; }
		}
		public IBoolPreferenceItem ShowOrderConfirmDialogItem {
			get { return _showOrderConfirmDialog; }
		}
		public bool ShowTradeNotification {
			get { return _showTradeNotification.Value; }
		}
		public IBoolPreferenceItem ShowTradeNotificationItem {
			get { return _showTradeNotification; }
		}
		public IBoolPreferenceItem ShowSuccessfulOrderMessageItem {
			get { return _showSuccessfulOrderMessage; }
		}
		public IBoolPreferenceItem AskPriceDragDropOrderItem {
			get { return _askPriceDragDropOrder; }
		}
		public IBoolPreferenceItem CloseFormOnOrderItem {
			get { return _closeFormOnOrder; }
		}
		public OrderFormStyle OrderFormStyle {
			get { return _orderFormStyle.Value; }
		}
		public EnumPreferenceItem<OrderFormStyle> OrderFormStyleItem {
			get { return _orderFormStyle; }
		}
		public IStringPreferenceItem TradeSoundFileItem {
			get { return _tradeSoundFile; }
		}
		public bool PositionRefreshByTrade {
			get { return _positionRefreshByTrade.Value; }
		}
		public IBoolPreferenceItem PositionRefreshByTradeItem {
			get { return _positionRefreshByTrade; }
		}
		public bool ShowMultipleCreditCloseWarning {
			get { return _showMultipleCreditCloseWarning.Value; }
		}
		public IBoolPreferenceItem ShowMultipleCreditCloseWarningItem {
			get { return _showMultipleCreditCloseWarning; }
		}
		public bool HalfTransparentView {
			get { return _halfTransparentView.Value; }
		}
		public IBoolPreferenceItem HalfTransparentViewItem {
			get { return _halfTransparentView; }
		}
		/// <summary>
		/// An order with more trades than this shows them in a list instead of a tooltip.
		/// </summary>
		public int MaxTradeElementForToolTip {
			get { return _maxTradeElementForToolTip.Value; }
		}
		public IIntPreferenceItem MaxTradeElementForToolTipItem {
			get { return _maxTradeElementForToolTip; }
		}
		public PartialTradeDisplay PartialTradeDisplay {
			get { return _partialTradeDisplay.Value; }
		}
		public EnumPreferenceItem<PartialTradeDisplay> PartialTradeDisplayItem {
			get { return _partialTradeDisplay; }
		}
		public int OrderListSortOption {
			get { return _orderListSortOption.Value; }
			set { _orderListSortOption.Value = value; }
		}
		public int PositionListSortOption {
			get { return _positionListSortOption.Value; }
			set { _positionListSortOption.Value = value; }
		}
		public string OrderListHiddenColumns {
			get { return _orderListHiddenColumns.Value; }
			set { _orderListHiddenColumns.Value = value; }
		}
		public string PositionListHiddenColumns {
			get { return _positionListHiddenColumns.Value; }
			set { _positionListHiddenColumns.Value = value; }
		}
		public OrderConfirmDrawingSettings OrderConfirmDrawingSettings {
			get { return _orderConfirmDrawingSettings; }
		}
		public TradeOrderListDrawingSettings OrderListDrawingSettings {
			get { return _orderListDrawingSettings; }
		}
		public PositionListDrawingSettings PositionListDrawingSettings {
			get { return _positionListDrawingSettings; }
		}
	}
}
