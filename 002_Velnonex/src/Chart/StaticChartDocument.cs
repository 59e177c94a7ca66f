/*
 * Provides a chart of one stock at a fixed quote unit (hourly, daily, weekly or monthly), together
 * with the view that frames it under a header and the session and factory that build them. The
 * document subscribes for the stock's data when a stock is set. It moves from Loading to Complete
 * in SubscribeComplete, and only then fetches the display quote and the quote used for indicator
 * evaluation; many later members read _quote and rely on that state. The session creates the
 * document first, then the view over it, then sets the stock. ReloadSchema swaps in a new document
 * when the schema name changes.
 */
using System;
using System.Drawing;
using Poderosa.Document;

using Velnonex.Data;
using Velnonex.Values;
using Velnonex.Common;
using Velnonex.Drawing;
using Velnonex.Environment;
using Velnonex.Lily;

namespace Velnonex.Chart {
	public class StaticChartDocument : ChartDocumentBase, IRealTimeDataSubscriber {
		/// <summary>
		/// _quote drives candles, labels and section lengths, while _indicatorEvalQuote feeds
		/// indicator evaluation; they come from different lookups only for the hourly unit.
		/// </summary>
		private Quote _quote, _indicatorEvalQuote;
		private Quote.QuoteUnit _unit;
		private ChartSectionInfo _sectionInfo; 
		//for GetTimeLabel etc.
		private BDate _for_label_cond;
		private BTime _for_label_condTime;

		/// <summary>
		/// Init(null) leaves the document Empty with no subscription until a stock is set.
		/// </summary>
		public StaticChartDocument(Quote.QuoteUnit unit) {
			_unit = unit;
			_for_label_cond = new BDate(0);
			_for_label_condTime = new BTime(0);
			Init(null);
		}

		/// <summary>
		/// The old stock's subscription is removed before the switch, and Init then subscribes for
		/// the new stock, or leaves the document Empty when stock is null.
		/// </summary>
		public override void SetCurrentStock(Stock stock) {
			if (_stock!=null)
				VelnonexRoot.DataSubscriberManager.RemoveRealTimeSubscriber(this);
			base.SetCurrentStock(stock);
			Init(stock);
		}

		public override void Dispose() {
			if (_stock!=null)
				VelnonexRoot.DataSubscriberManager.RemoveRealTimeSubscriber(this);
			base.Dispose();
		}

		/// <summary>
		/// Monthly subscribes MonthlyChart only when the specific monthly provider option is on,
		/// and DailyChart otherwise. Hourly subscribes HourlyChart, and every other unit subscribes
		/// DailyChart. Status stays Loading until SubscribeComplete or ForcedSubscribeComplete sets
		/// Complete.
		/// </summary>
		private void Init(Stock stock) {
			_sectionInfo = ChartSectionInfo.Empty;
			if (stock==null) {
				_quote = null;
				_documentStatus = VelnonexDocumentStatus.Empty;
			}
			else {
				_documentStatus = VelnonexDocumentStatus.Loading;
				SubscribeDataKind t;
				if (_unit==Quote.QuoteUnit.Monthly)
					t = BRuntimeOpts.USE_SPECIFIC_MONTHLY_QUOTE_PROVIDER? SubscribeDataKind.MonthlyChart: SubscribeDataKind.DailyChart;
				else
					t = _unit==Quote.QuoteUnit.Hourly? SubscribeDataKind.HourlyChart: SubscribeDataKind.DailyChart;
				VelnonexRoot.DataSubscriberManager.AddRealtimeSubscriber(this, new SubscribeRequest(stock, t));
			}
		}

		void IStockBasedDataSubscriber.NotifyStartReload() {
			EnterLoadingStatus();
		}

		void IStockBasedDataSubscriber.NotifyPartialSubscribe(Stock stock, SubscribeDataKind kind, AsyncOpResult result) {
			// Only an asynchronous partial result puts the document back into Loading, and other
			// results leave the status as it is.
			if (result==AsyncOpResult.Async)
				_documentStatus = VelnonexDocumentStatus.Loading;
		}

		/// <summary>
		/// Installs one quote for both display and indicator evaluation and marks the document
		/// Complete without OnSubscribeComplete; a later SubscribeComplete then returns early.
		/// </summary>
		public void ForcedSubscribeComplete(Stock stock, Quote quote) {
			_stock = stock;
			_quote = quote;
			_indicatorEvalQuote = quote;
			_documentStatus = VelnonexDocumentStatus.Complete;
		}

		void IStockBasedDataSubscriber.SubscribeComplete() {
			// While the status is Complete, a repeated completion keeps the quotes already looked
			// up and does not call OnSubscribeComplete again.
			if (_documentStatus==VelnonexDocumentStatus.Complete)
				return;
			_quote = LookupQuote();
			_indicatorEvalQuote = LookupIndicatorEvalQuote();
			_documentStatus = VelnonexDocumentStatus.Complete;
			OnSubscribeComplete();
		}

		void IStockBasedDataSubscriber.SubscribeFailed(string reason) {
			DefaultSubscribeFailed(reason);
		}

		/// <summary>
		/// A thinning time of 0 and an empty RealTimeProcess mean real-time data passed here is
		/// ignored; quotes change only through lookups.
		/// </summary>
		int IRealTimeDataSubscriber.ThinningTime {
			get {
				return 0;
			}
		}

		void IRealTimeDataSubscriber.RealTimeProcess(DataProcessArg arg) {
		}


		public override int LastClosePrice {
			get {
				// Before Complete a fixed 10000 is returned instead of reading _quote, which may
				// still be null.
				if (_documentStatus!=VelnonexDocumentStatus.Complete)
					return 10000;
				return _quote.LastCandle.Close;
			}
		}

		public override void ReloadQuote() {
			if (_stock!=null) {
				_quote = LookupQuote();
				_indicatorEvalQuote = LookupIndicatorEvalQuote();
			}
		}

		public override Quote SourceQuote {
			get {
				return _quote;
			}
		}

		public override Quote IndicatorEvalQuote {
			get {
				return _indicatorEvalQuote;
			}
		}

		private Quote LookupQuote() {
			if (_unit==Quote.QuoteUnit.Hourly)
				return VelnonexRoot.HourlyBasedQuoteProvider.GetActive(_stock, SourceSchema.ChartScale);
			else if (_unit==Quote.QuoteUnit.Monthly) {
				if (BRuntimeOpts.USE_SPECIFIC_MONTHLY_QUOTE_PROVIDER)
					return VelnonexRoot.MonthlyBasedQuoteProvider.GetActive(_stock);
				else
					return VelnonexRoot.DateBasedQuoteProvider.GetActive(_stock, _unit, VelnonexRoot.FixedPreferences.Chart.ReflectSplit);
			}
			else
				return VelnonexRoot.DateBasedQuoteProvider.GetActive(_stock, _unit, VelnonexRoot.FixedPreferences.Chart.ReflectSplit);
		}

		/// <summary>
		/// This differs from LookupQuote only for Hourly, where the indicator quote is requested at
		/// scale 1 instead of the schema's chart scale. Monthly, daily and weekly return the same
		/// provider result as the display quote.
		/// </summary>
		private Quote LookupIndicatorEvalQuote() {
			if (_unit==Quote.QuoteUnit.Hourly)
				return VelnonexRoot.HourlyBasedQuoteProvider.GetActive(_stock, 1);
			else if (_unit==Quote.QuoteUnit.Monthly) {
				if (BRuntimeOpts.USE_SPECIFIC_MONTHLY_QUOTE_PROVIDER)
					return VelnonexRoot.MonthlyBasedQuoteProvider.GetActive(_stock);
				else
					return VelnonexRoot.DateBasedQuoteProvider.GetActive(_stock, _unit, VelnonexRoot.FixedPreferences.Chart.ReflectSplit);
			}
			else
				return VelnonexRoot.DateBasedQuoteProvider.GetActive(_stock, _unit, VelnonexRoot.FixedPreferences.Chart.ReflectSplit);
		}

		public override ChartSectionInfo SectionInfo {
			get {
				// Built lazily once Complete: a Data section of _quote.Count candles, plus a
				// Forward section when indicators project ahead. For example, 500 candles and
				// FutureLength 26 give [Data 500, Forward 26]. Later reads only stretch the data
				// section when the quote count changes, and before Complete the Empty value is
				// returned.
				if (_documentStatus==VelnonexDocumentStatus.Complete) {
					if (_sectionInfo.IsEmpty) {
						int future_length = _indicators.FutureLength;
						if (future_length==0)
							_sectionInfo = new ChartSectionInfo(ChartSectionType.Data, _quote.Count);
						else
							_sectionInfo = new ChartSectionInfo(new ChartSectionType[] {ChartSectionType.Data, ChartSectionType.Forward}, new int[] {_quote.Count, future_length});
					}
					else if (_sectionInfo.FirstData.length!=_quote.Count)
						_sectionInfo.UpdateLength(_sectionInfo.FirstData.index, _quote.Count);
				}
				return _sectionInfo;
			}
		}

		public override QuoteDateMap QuoteDateMap {
			get {
				return _quote.DateMap;
			}
		}

		/// <summary>
		/// Forces a full rebuild on the next SectionInfo read; otherwise a changed FutureLength
		/// would not be picked up, because the cache only tracks the quote count.
		/// </summary>
		public override void ResetSectionInfo() {
			_sectionInfo = ChartSectionInfo.Empty;
		}

		public override Candle GetCandleAt(CHARTPOSITION position) {
			int index = position.ToDataIndexSoft();
			// A position that maps to no data index (-1) gives null instead of a candle.
			if (index==-1)
				return null;
			else
				return _quote.CandleAt(index);
		}

		private Candle GetCandleAtOrNull(int data_index) {
			if (data_index<0 || data_index>=_quote.Count)
				return null;
			return _quote.CandleAt(data_index);
		}


		public override int GetDateOrTimeAt(CHARTPOSITION position) {
			int index = position.ToDataIndexSoft();
			if (index==-1)
				return -1;
			else
				return _quote.CandleAt(index).RawTime;
		}

		/// <summary>
		/// Needs an exact raw-time match. It reads the cached _sectionInfo field directly, so
		/// SectionInfo should have been built before this is called.
		/// </summary>
		public override bool GetChartPositionAt(int raw_time, out CHARTPOSITION pos) {
			int index = _quote.FindExactly(raw_time);
			if (index==-1) {
				pos = CHARTPOSITION.Empty(_sectionInfo);
				return false;
			}
			else {
				pos = _sectionInfo.GetChartPositionByData(index);
				return true;
			}
		}

		/// <summary>
		/// Returns the next candle's Date, not its RawTime, and -1 when the position has no data
		/// index or is on the last candle.
		/// </summary>
		public override int GetNextDateOrTimeAt(CHARTPOSITION position) {
			int index = position.ToDataIndexSoft();
			if (index==-1)
				return -1;
			Candle c = _quote.CandleAtOrNull(index+1);
			if (c!=null)
				return c.Date;
			return -1;
		}
	
		/// <summary>
		/// Points the evaluation context at data_index: CurrentDate comes from the candle's raw
		/// time, and _contextQuote exposes indicator-eval candles only up to that point, so
		/// indicators see no later data.
		/// </summary>
		protected override bool AdjustEvalContext(EvalContext context, int data_index) {
			Candle c = GetCandleAtOrNull(data_index);
			if (c!=null)
				context.CurrentDate = BDate.LetRaw(context.CurrentDate, c.RawTime);
			else
				context.CurrentDate = null;
			//value context
			if (_quote.Scale==1) { //hourly(1時間足) : no reason of subtle ajustment
				// With a scale-1 quote the two series are indexed alike, so the count is
				// data_index+1; index 9 exposes the first 10 eval candles.
				_contextQuote.Set(_indicatorEvalQuote, 0, data_index+1);
			}
			else {
				//raw time を得て、それを_contextQuote の Candle の raw_time と比べる必要がある。だから直感に反するがこの API となる
				if (c.Index<_quote.Count-1) {
					// The end is taken from the next display candle's raw time, and the index
					// FindNearestFuture returns for it becomes the count. The last display candle
					// instead exposes the whole eval quote.
					int rt = _quote.CandleAt(c.Index+1).RawTime;
					int i = _indicatorEvalQuote.FindNearestFuture(rt);
					_contextQuote.Set(_indicatorEvalQuote, 0, i);
				}
				else
					_contextQuote.Set(_indicatorEvalQuote, 0, _indicatorEvalQuote.Count);
			}
			context.ContextValue = _contextQuote;
			context.CurrentStock.Stock = _stock;
			context.AskBidMode = VelnonexRoot.FixedPreferences.Chart.AskBidPriceMode;
			return true;
		}

		/// <summary>
		/// Hourly returns null, daily looks up the exact date, weekly uses the first-to-last date
		/// range of the week containing raw_time, and monthly uses raw_time to raw_time+31 in raw
		/// units.
		/// </summary>
		public override SplitInfo FindSplitInfo(int raw_time) {
			AbstractStockProfile prof = _stock.Profile;
			switch (_unit) {
				case Quote.QuoteUnit.Hourly:
					return null; //reflect the latest split status
				case Quote.QuoteUnit.Daily:
					return prof.FindSplitInfo(raw_time);
				case Quote.QuoteUnit.Weekly:  {
					WeeklyDateIndex idx = WeeklyDateMap.FindByDate(raw_time);
					return prof.FindSplitInfo(idx.FirstDate, idx.LastDate);
				}
				case Quote.QuoteUnit.Monthly:
					return prof.FindSplitInfo(raw_time, raw_time+31);
				default:
					return null;
			}
		}

		/// <summary>
		/// Daily marks the first candle of a new month, weekly a week that starts a quarter,
		/// monthly January, and hourly a change of day; index 0 never marks for daily or hourly. In
		/// the quarter label, (Month+2)/3 maps month 4 to 2 and month 12 to 4.
		/// </summary>
		public override bool IsTimeDelimiterRequired(int index, out string str) {
			str = null;
			Candle c = _quote.CandleAtOrNull(index);
			if (c==null)
				return false;
			_for_label_cond.LetInt(c.Date);
			switch (_unit) {
				case Quote.QuoteUnit.Daily:
					if (index>0 && new BDate(_quote.CandleAt(index-1).Date).Month != _for_label_cond.Month)
						str = string.Format("{0}年{1}月",_for_label_cond.Year, _for_label_cond.Month);
					break;
				case Quote.QuoteUnit.Weekly:
					if (WeeklyDateMap.FindByDate(_for_label_cond.AsInt()).StartOfQuarter)
						str = string.Format("{0}年{1}Q",_for_label_cond.Year, (_for_label_cond.Month+2)/3);
					break;
				case Quote.QuoteUnit.Monthly:
					if (_for_label_cond.Month==1)
						str = string.Format("{0}年",_for_label_cond.Year);
					break;
				case Quote.QuoteUnit.Hourly:
					BDate cur = _quote.DateMap.DateAt(c.DateIndex);
					BDate prv = (c.Index==0)? null: _quote.DateMap.DateAt(_quote.CandleAt(c.Index-1).DateIndex);
					if (prv!=null && cur.Day!=prv.Day) {
						if (_quote.Scale==1 || MarketUtil.IsMarketOpenDate(MarketCalendar.WorldFX, cur.AsInt()))
							str = string.Format("{0:D2}/{1:D2}", cur.Month, cur.Day);
						else
							str = "";
					}
					break;
			}
			return str!=null;
		}
	
		public override string GetTimeLabel(int raw_time) {
			_for_label_cond.LetInt(raw_time);
			switch (_unit) {
				case Quote.QuoteUnit.Daily:
					return string.Format("{0}年{1}月{2}日({3})", _for_label_cond.Year, _for_label_cond.Month, _for_label_cond.Day, _for_label_cond.DayOfWeekString);
				case Quote.QuoteUnit.Weekly:
					return string.Format("{0}年{1}月{2}日～", _for_label_cond.Year, _for_label_cond.Month, _for_label_cond.Day);
				case Quote.QuoteUnit.Monthly:
					return string.Format("{0}年{1}月", _for_label_cond.Year, _for_label_cond.Month);
				case Quote.QuoteUnit.Hourly: {
					_for_label_condTime.LetInt(raw_time&0xFFFFF);
					// Hourly raw times hold the time in the low 20 bits and a DateMap index above
					// them, so a raw time of (3<<20)|t labels the date at index 3.
					BDate localdate = _quote.DateMap.DateAt((raw_time&~0xFFFFF)>>20);
					return string.Format("{0}月{1}日 {2}:00", localdate.Month, localdate.Day, _for_label_condTime.Hour);
				}
				default:
					return "";
			}
		}
	}

	#region view

	/// <summary>
	/// Header layout settings, with heights and offsets in pixels.
	/// </summary>
	public class StaticChartViewSettings : DrawingSettingsBase {
		public DSInt headerHeight;
		public DSInt stockNameLeft;
		public DSFont headerFont;
		public DSBrush headerTextColor;

		public StaticChartViewSettings(string id) : base(id) {
		}

		protected override void CreateElements() {
			headerFont = DefineFont("headerFont", "ＭＳ ゴシック", 11);
			headerHeight = DefinePositiveInt("headerHeight", 20);
			stockNameLeft = DefinePositiveInt("stockNameLeft", 64);
			headerTextColor = DefineBrush("headerTextColor", Color.Ivory);
		}
	}


	//見た目の上でのViewの部分の設定(チャート部分に閉じた話はStaticChartDocument^^^)
	public class StaticChartViewContent : ChartViewContentBase {
		private const int FRAME_MARGIN = 3;
		private StaticChartSession _session;
		private StaticChartViewSettings _viewSettings;

		/// <summary>
		/// The layout cuts the scroll bar height off the bottom and the header height off the top,
		/// and gives the remaining rectangle to the chart drawing.
		/// </summary>
		public StaticChartViewContent(StaticChartSession session, StaticChartDocument doc) : base(session, doc) {
			_session = session;
			_viewSettings = VelnonexRoot.FixedPreferences.Chart.StaticChartViewSettings;
			_rectangleOperator = new Brarevan.LocationOperation.RectangleOperatorBuilder()
				.Cut(Brarevan.LocationOperation.SplitDir.Bottom, _scrollBar.AsControl.Height)
				.Cut(Brarevan.LocationOperation.SplitDir.Top, _viewSettings.headerHeight.V)
				.ProbeBRect(_chartDrawing.OutBoundRect).Append(_chartDrawing.RectOp).Finish();
		}
		
		public override void Attach(Velnonex.Forms.VelnonexDefaultControl parent) {
			// The layout is run against the parent's client rectangle before base.Attach, so the
			// chart has bounds when it attaches.
			_rectangleOperator.Rect(parent.ClientRectangle);
			base.Attach(parent);
			if (_chartDrawing.ChartDataSource!=null) //stockがあらかじめ与えられているとき
				_chartDrawing.DataUpdateDirect();
		}


		public override Poderosa.Commands.IPoderosaMenuGroup[] CreateContextMenuContent() {
			// Chart-type items appear only for hourly schemas, and never in the WelvoTroPersonal
			// edition.
			bool chart_type_visibility = VelnonexVersionInfo.EDITION!=VelnonexEditions.WelvoTroPersonal && _session.GetSourceSchema().ChartUnit==Quote.QuoteUnit.Hourly;

			// The ordering menu group is inserted only when the Ordering plugin instance exists.
			if (Ordering.OrderingPlugin.Instance==null)
				return new Poderosa.Commands.IPoderosaMenuGroup[] {
					new ChartMenuGroups.StaticChartSettingsMenuGroup(),
					new ChartMenuGroups.DataSettingMenuGroup(new SetStockCommand(this), true),
					new ChartMenuGroups.ChartUIMenuGroup(chart_type_visibility)
				};
			else
				return new Poderosa.Commands.IPoderosaMenuGroup[] {
					new ChartMenuGroups.StaticChartSettingsMenuGroup(),
					new ChartMenuGroups.ChartOrderMenuGroup(),
					new ChartMenuGroups.DataSettingMenuGroup(new SetStockCommand(this), true),
					new ChartMenuGroups.ChartUIMenuGroup(chart_type_visibility)
				};
		}


		/// <summary>
		/// Incomplete states are drawn by PaintIncompleteCases. Otherwise the chart is drawn first,
		/// then the omitted-item warning under the code input box, then the free lines on top.
		/// Exceptions are reported instead of leaving the paint handler.
		/// </summary>
		public override void OnPaint(System.Windows.Forms.PaintEventArgs args) {
			try {
				if (PaintIncompleteCases(args))
					return;
				System.Drawing.Graphics g = args.Graphics;
				_chartDrawing.Paint(g, args.ClipRectangle);
				if (_omittedItemInfoText!=null)
					g.DrawString(_omittedItemInfoText, _chartDrawing.ChartDrawingSettings.stockInfoFont.F, _chartDrawing.ChartDrawingSettings.warningColor.B, _codeInputBox.Left, _codeInputBox.Bottom+2);
				PaintFreeLines(g, args.ClipRectangle);
			}
			catch (Exception ex) {
				Poderosa.RuntimeUtil.ReportException(ex);
			}
		}

		private void PaintHeader(System.Drawing.Graphics g) {
			System.Drawing.Brush b = _viewSettings.headerTextColor.B;
			AbstractStockProfile prof = _session.Document.CurrentStock.Profile;
			g.DrawString(string.Format("{0} {1}", prof.Code, prof.Name), _viewSettings.headerFont.F, b, _viewSettings.stockNameLeft.V, 2);
		}

		public override void Dispose() {
			base.Dispose();
		}

	}
	#endregion

	#region session

	public class StaticChartSession : ChartSessionBase {
		private StaticChartViewContent _content;
		private StaticChartDocument _document;
		private Quote.QuoteUnit _unit;

		/// <summary>
		/// The view is built over the already-registered document, and the stock is set last, after
		/// Init has registered the document and view with the session.
		/// </summary>
		public StaticChartSession(StaticChartSessionCreateParam p) {
			ChartSchema s = p.Schema;
			Stock sto = p.Stock;
			_unit = s.ChartUnit;
			
			_document = new StaticChartDocument(_unit);
			CreateDocument(_document, s);
			_content = new StaticChartViewContent(this, _document);
			AdjustCaption(sto);
			Init(_document, _content, s.FullID);
			InternalSetCurrentStock(sto);
		}
	
		//exceptional cases
		public override Poderosa.Commands.CommandResult InternalSetCurrentStock(Stock stock) {
			AdjustCaption(stock);
			return base.InternalSetCurrentStock(stock);
		}

		/// <summary>
		/// Clears the stock name from the caption and the code input box before the base failure
		/// handling.
		/// </summary>
		protected override void SubscribeFailed() {
			AdjustCaption(null);
			_content.ResetCodeInputBox(null);
			base.SubscribeFailed();
		}

		public override void ReloadSchema(string schema_name, Stock stock) {
			if (_document.DocumentStatus==VelnonexDocumentStatus.Loading) { //非垢活なため。どうも一旦Nullにして非同期でやり直すというのがまずいようだ
				return;
			}

			// The stock is cleared first, so an unknown schema name returns with no stock set. A
			// new name builds a fresh document for its unit and swaps it into the existing view
			// and session before the requested stock is set again.
			InternalSetCurrentStock(null);

			if (schema_name!=_sourceSchemaName) {
				ChartSchema s = VelnonexRoot.SchemaRoot.FindStaticChartSchema(schema_name);
				if (s==null)
					return;
					
				_sourceSchemaName = schema_name;
				_unit = s.ChartUnit;

				//_drawingはやり直すが_viewのコンテントは変えない
				_document = new StaticChartDocument(s.ChartUnit);
				CreateDocument(_document, s);
				_content.ReplaceDocument(_document);
				ReplaceDocument(_document);
			}
			InternalSetCurrentStock(stock); //state will be adjusted
		}

		private void AdjustCaption(Stock stock) {
			// With a null stock the caption is the description followed by " - " and nothing.
			_caption = string.Format("{0} - {1}", _document.SourceSchema.description.ParseMandatoryString(), (stock==null? "": stock.Profile.Name));
		}

		/// <summary>
		/// Looks the schema up by name on every call.
		/// </summary>
		public override ChartSchema GetSourceSchema() {
			return VelnonexRoot.SchemaRoot.FindStaticChartSchema(_sourceSchemaName);
		}

		public StaticChartDocument Document {
			get {
				return _document;
			}
		}

		public StaticChartViewContent ViewContent {
			get {
				return _content;
			}
		}
	}

	internal class StaticChartSessionFactory : ChartSessionFactoryBase {
		
		public override string SessionClassName {
			get {
				return typeof(StaticChartSession).FullName;
			}
		}

		/// <summary>
		/// Returns null for an unknown schema name instead of throwing.
		/// </summary>
		public override ChartSessionBase CreateChartSession(string schemaname, Stock stock) {
			ChartSchema s = VelnonexRoot.SchemaRoot.FindStaticChartSchema(schemaname);
			if (s==null)
				return null;
			StaticChartSessionCreateParam p = new StaticChartSessionCreateParam(s, stock);
			return new StaticChartSession(p);
		}
	}

	#endregion
}
