/*
 * Watches user-drawn free lines that are set up as crossing alerts. On each document event, the
 * latest minute price and the previous candle's close are tested against each waiting line's
 * equation. A crossing stores alert text and moves the line to Popup. A later call to
 * ShowPopupWindowForNewItems shows a dialog for each such line and moves it to Confirmed. Lines
 * that have alerted then report their text as a sticky leaf at the data index where they crossed.
 */
namespace Velnonex.Chart {
	using System;
	using System.Collections.Generic;
	using Poderosa;
	using Poderosa.Serializing;
	using Poderosa.Preferences;
	using Poderosa.UI;
	using Poderosa.Util;
	using Poderosa.Forms;
	using Poderosa.Util.Drawing;
	using Poderosa.Boot;
	using Velnonex.Drawing;
	using Velnonex.Forms;
	using Velnonex.Alert;
    using Velnonex.Data;
    using Velnonex.Values;

	/// <summary>
	/// Pairs a free line with its alert state and the coefficients of the line's implicit equation
	/// over (data index, price).
	/// </summary>
	public class FreeLineWithAlert {
		public enum StatusT {
			Waiting,
			Popup,
			Confirmed
		}
		private IChartDataSource _data;
		private FreeLine _line;
		private StatusT _status; 
		private int _alertDataIndex;
		private BTime _alertTime;
		private int _alertPrice;
		private string _alertText;
		private double _lpA, _lpB, _lpC; //line parameter for a point-slope equation : lpA * ind + lpB * price + lpC == 0
		
		/// <summary>
		/// For a horizontal line, A=0, B=1 and C=-price, so the equation is price minus that price.
		/// Otherwise A is 1, C is solved from both end points, and B is chosen so the start point
		/// gives zero. For example, start (index 0, price 100) and end (index 10, price 200) give
		/// C=(10·100−0·200)/100=10 and B=(−0−10)/100=−0.1. Checking the end point: 10−20+10=0.
		/// </summary>
		public FreeLineWithAlert(FreeLine line, IChartDataSource data) {
			_line = line;
			_data = data;
			_status = StatusT.Waiting;
			CHARTPOSITION cstart, cend;
			data.GetChartPositionAt(line.Start.datetime, out cstart);
			data.GetChartPositionAt(line.End.datetime, out cend);
			if(line.Start.price == line.End.price) {
				_lpA = 0;
				_lpB = 1;
				_lpC = -line.Start.price;
			}
			else {
				_lpA = 1;
				_lpC = (cend.ToDataIndex() * line.Start.price - cstart.ToDataIndex() * line.End.price) / (line.End.price - line.Start.price);
				_lpB = (- _lpA * cstart.ToDataIndex() - _lpC) / line.Start.price;
			}
		}
		public StatusT Status {
			get {
				return _status;
			}
			set {
				_status = value;
			}
		}
		public FreeLine Line {
			get {
				return _line;
			}
		}
		public string AlertText {
			get {
				return _alertText;
			}
		}
		public int AlertDataIndex {
			get {
				return _alertDataIndex;
			}
		}
		/// <summary>
		/// Records where and at what price the crossing happened, and moves the line to Popup so
		/// ShowPopupWindowForNewItems will pick it up.
		/// </summary>
		public void SetAlertText(string text, int dataIndex, BTime alertTime, int alertPrice) {
			_alertDataIndex = dataIndex;
			_alertText = text;
			_status = StatusT.Popup;
            _alertTime = alertTime;
            _alertPrice = alertPrice;
        }
		/// <summary>
		/// Evaluates the line equation at both points. Opposite signs mean the points lie on
		/// opposite sides of the line. For example, with A=1, B=-0.1, C=10, the point (4,160) gives
		/// −2 and (5,140) gives 1, so the product is negative. A point exactly on the line gives 0
		/// and is not counted as a crossing.
		/// </summary>
		public bool CrossAgainstPivot(int data_index1, double value1, int data_index2, double value2) {
			double variation1 = _lpA * data_index1 + _lpB * value1 + _lpC;
			double variation2 = _lpA * data_index2 + _lpB * value2 + _lpC;
			return variation1 * variation2 < 0;
		}
		public SmallAlertDrawing CreateSmallAlertDrawing() {
			SmallAlertDrawing sad = new SmallAlertDrawing();
			sad.SetContent(_data.Stock, _alertTime, _alertText, _alertPrice);
			
			return sad;
		}
	}
	
	public class FreeLineCrossChecker : ICustomCodeSticky {
		private ChartDocumentBase _chart;
		private List<FreeLineWithAlert> _lines;
		public FreeLineCrossChecker(ChartDocumentBase chart) {
			_chart = chart;
			_lines = new List<FreeLineWithAlert>();
		}
		public StickyTextStyle TextStyle {
			get {
				return StickyTextStyle.Normal;
			}
		}
		/// <summary>
		/// The chart is passed as the data source used to map the line's times to data indices.
		/// Adding the same line twice creates two entries.
		/// </summary>
		public void AddNewLine(FreeLine line) {
			_lines.Add(new FreeLineWithAlert(line, _chart));
			line.Category = FreeLineCategory.AlertCrossing;
		}
		/// <summary>
		/// Only the first entry whose line matches is removed, and that line's category goes back
		/// to Normal.
		/// </summary>
		public void RemoveLine(FreeLine line) {
			for(int i = 0; i < _lines.Count; i++) {
				if(_lines[i].Line == line) {
					_lines.RemoveAt(i);
					line.Category = FreeLineCategory.Normal;
					return;
				}
			}
		}
		/// <summary>
		/// Only the tracking list is emptied. The lines' categories are left as they are.
		/// </summary>
		public void Clear() {
			_lines.Clear();
		}
		public void OnDocumentEvent() {
            //create extended line and judge if crossing against it.
            IntraDayTrade tr = VelnonexRoot.IntraDayTradeProvider.Lookup(_chart.Stock);

            // At least three minute candles are required, so the candle at cur_data_index - 1
            // always exists.
            if (tr.Minutely.Count <= 2)
                return;

            //current(or last confirmed) values
            int cur_data_index = tr.LastMinuteCandle.IsNil ? tr.Minutely.Count - 1 : tr.Minutely.Count;
            int cur_price = tr.LastMinuteCandle.IsNil ? tr.Minutely.LastCandle.Close : tr.LastMinuteCandle.Close;
            int cur_time = tr.LastMinuteCandle.IsNil ? tr.Minutely.LastCandle.RawTime : tr.LastMinuteCandle.RawTime;

            //Query
            for (int i = 0; i < _lines.Count; i++)
            {
                FreeLineWithAlert line = _lines[i];
                // Only Waiting lines are tested, so each line raises at most one alert.
                if (line.Status == FreeLineWithAlert.StatusT.Waiting && line.CrossAgainstPivot(cur_data_index - 1, tr.Minutely.CandleAt(cur_data_index - 1).Close, cur_data_index, cur_price))
                {
                    line.SetAlertText(FormatStickyText(line), cur_data_index, new BTime(cur_time), cur_price);
                }
            }
            //When new alert has risen, each process is controled by message boxes. So we don't need to care which value is the current price after.
        }
        /// <summary>
        /// Each line is marked Confirmed before its non-modal dialog is shown, so a repeated call
        /// does not open the same alert again.
        /// </summary>
        public void ShowPopupWindowForNewItems() {
            for (int i = 0; i < _lines.Count; i++ )
            {
                FreeLineWithAlert line = _lines[i];
                if (line.Status == FreeLineWithAlert.StatusT.Popup)
                {
                    SmallAlertDrawing sad = line.CreateSmallAlertDrawing();
                    line.Status = FreeLineWithAlert.StatusT.Confirmed;
                    SmallAlertDialog dlg = new SmallAlertDialog("ラインクロス通知", sad);
                    dlg.Show(); //non-modal
                }
            }
		}

		/// <summary>
		/// Lines in either Popup or Confirmed state count, so a sticky leaf appears as soon as the
		/// crossing is detected, before the dialog is shown.
		/// </summary>
		public bool CheckStickyLeafExists(ChartDocumentBase chart, int data_index) {
			for (int i = 0; i < _lines.Count; i++) {
				FreeLineWithAlert line = _lines[i];

				if (line.Status != FreeLineWithAlert.StatusT.Waiting && line.AlertDataIndex == data_index) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns only the first matching line's text. When no line matches, identifiers stays
		/// null.
		/// </summary>
		public void FormatStickyLeavesTitle(ChartDocumentBase chart, int data_index, ICustomCodeStickyConfiguration config, out IRuntimeStickyLeafContentIdentifier[] identifiers) {
			identifiers = null;

			for (int i = 0; i < _lines.Count; i++) {
				FreeLineWithAlert line = _lines[i];

				if (line.Status != FreeLineWithAlert.StatusT.Waiting && line.AlertDataIndex == data_index) {
					identifiers = new IRuntimeStickyLeafContentIdentifier[] { new FixedStickyLeafText(line.AlertText) };
					return;
				}
			}
		}
		/// <summary>
		/// There is no configuration to persist: serializing gives an empty string and
		/// deserializing gives null.
		/// </summary>
		public string SerializeConfiguration(ICustomCodeStickyConfiguration config) {
			return "";
		}
		public ICustomCodeStickyConfiguration DeserializeConfiguration(string value)	{
			return null;
		}

		
		/// <summary>
		/// The end-point prices are cast to int before formatting. The time labels come from the
		/// chart.
		/// </summary>
		private string FormatStickyText(FreeLineWithAlert item) {
			AbstractStockProfile stockProfile = _chart.Stock.Profile;
			return string.Format("ラインクロス\n{0}@{1} - {2}@{3}"
				, _chart.GetTimeLabel(item.Line.Start.datetime), stockProfile.FormatPrice((int)item.Line.Start.price)
				, _chart.GetTimeLabel(item.Line.End.datetime), stockProfile.FormatPrice((int)item.Line.End.price));
		}


		/// <summary>
		/// Body text is never available here: the result is always Failed and the body is empty.
		/// </summary>
		public Velnonex.Data.AsyncOpResult TryGetBodyText(ChartDocumentBase chart, int data_index, IRuntimeStickyLeafContentIdentifier provider, out string bodyText) {
			bodyText = "";
			return AsyncOpResult.Failed;
		}
	}
}
