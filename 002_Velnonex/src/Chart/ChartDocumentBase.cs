/*
 * Provides the shared core of a chart document: it turns a chart schema into runtime oscillator
 * groups, indicators and stickies, then answers per-position queries for indicator values, candle
 * extras and sticky leaves. ConstructWithSchema must run first, because it ends in
 * CompleteCreation, which creates the value cache that every query and every clear relies on.
 * Queries look in that cache by data index. On a miss, they ask the subclass through
 * AdjustEvalContext to fill the one shared EvalContext before evaluating. Subclasses load quotes
 * and then call OnSubscribeComplete, which empties the cache and restores saved free lines.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Brarevan;
using Brarevan.ORT;
using Poderosa;
using Velnonex.Data;
using Velnonex.Drawing;
using Velnonex.Values;
using Velnonex.Evaluators;
using Velnonex.Environment;

namespace Velnonex.Chart {
	//ドキュメントはたとえば「1時間足チャートdocument」。
	//抽象クラスであり、subscribe中はsubclassに処理を任せる。
	public abstract class ChartDocumentBase : VelnonexDocumentBase, IChartDataSource {
		/// <summary>
		/// Kept from ConstructWithSchema; OnSubscribeComplete reads its ChartUnit and ChartScale to
		/// look up the saved free lines.
		/// </summary>
		private ChartSchema _schema; //チェックインメソッドでクリアすべからざる構造
		
		/// <summary>
		/// Created from the schema's customCandlePaint type name and left null when the schema
		/// names none, so every use checks for null first.
		/// </summary>
		private ICustomCandlePaint _customCandlePaint;

		protected RuntimeIndicatorSet _indicators;
		protected RuntimeStickySet _stickies;
		protected RuntimeOscillatorGroupSet _oscillatorGroupSet;
		/// <summary>
		/// A single context shared by all evaluations; AdjustEvalContext refills it for each data
		/// index, so its contents match only the index last adjusted.
		/// </summary>
		protected EvalContext _evalContext;
		protected Stock _stock;
		protected FreeLineSet _freeLineSet;

		//クォートデータがインディケータ評価のために必要とする情報。IndicatorEvalQuote。
		protected SubseqQuote _contextQuote;

		/*
		 * チャートの情報を保存しておくと便利な箇所に使うプロパティ
		 * */
		protected IndicatorValueCache _indicatorValueCache;

		//チャート上のローソク足で、パラメータに依存するハイライト処理を行う場合は、そのインスタンスをセットする
		protected ICandleExtraModifier _candleExtraModifier;

		private bool _constructing;

		/// <summary>
		/// Creates empty sets only; the value cache stays null until CompleteCreation, so no query
		/// or cache clear may run before ConstructWithSchema.
		/// </summary>
		public ChartDocumentBase() {
			_constructing = true;

			_indicators = new RuntimeIndicatorSet();
			_stickies = new RuntimeStickySet();
			_evalContext = new EvalContext();
			_evalContext.CurrentStock = new StockRef();
			_oscillatorGroupSet = new RuntimeOscillatorGroupSet();
			_contextQuote = new SubseqQuote(null, 0, 0);
			_freeLineSet = new FreeLineSet();
		}

		//-------
		//プロパティ
		//-------
		//subscribeメソッドか、チェックインメソッド(派生クラス)内で設定される
		public Stock CurrentStock {
			get {
				return _stock;
			}
		}

		

		public IndicatorValueCache ValueCache {
			get {
				return _indicatorValueCache;
			}
		}

		public RuntimeStickySet StickySet {
			get {
				return _stickies;
			}
		}

		public ChartSchema SourceSchema {
			get {
				return _schema;
			}
		}

		public ICandleExtraModifier CandleExtraModifier {
			get { return _candleExtraModifier; }
			set { _candleExtraModifier = value; }
		}

		public FreeLineSet FreeLineSet {
			get {
				return _freeLineSet;
			}
		}

		//-------
		//メソッド
		//-------
		//このメソッドで、StickySetとIndicatorSetが最終的な形に配置される
		public void ConstructWithSchema(ChartSchema schema) {
			this._schema = schema;

			//CustomPaint
			string paint = schema.customCandlePaint.ParseOptionalString(null);
			if (paint != null) {
				// An object that does not implement ICustomCandlePaint aborts construction with a
				// FormatException whose message starts with the schema location.
				object o = BUtil.CreateObjectFromName(typeof(ChartDocumentBase), paint);
				this._customCandlePaint = o as ICustomCandlePaint;
				if (_customCandlePaint == null) {
					throw new System.FormatException(string.Format("{0}\n{1}はICustomCodeIndicatorElementを備えません", schema.customCandlePaint.LocationString, paint));
				}
			}

			// Groups are built before indicators so that each indicator can find its declared
			// group here, keyed by the group's schema object; the index given to a group is its
			// position in the schema list.
			Dictionary<OscillatorGroupSchema, RuntimeOscillatorGroup> groups = new Dictionary<OscillatorGroupSchema, RuntimeOscillatorGroup>();
			//OscillatorGroup
			for (int i = 0; i < schema.oscillatorGroup.Count; i++) {
				OscillatorGroupSchema s = schema.oscillatorGroup[i];
				RuntimeOscillatorGroup gr = new RuntimeOscillatorGroup(s, s.id.Value, i);
				AddOscillatorGroup(gr); //チャートに加える
				groups.Add(s, gr);
			}

			//インディケータ
			for (int i = 0; i < schema.indicator.Count; i++) {
				IndicatorSchema ichema = schema.indicator[i];
				// Passing the current ElementCount as the base gives every element a document-wide
				// index: if the first indicator has 3 elements (0, 1, 2), the second indicator's
				// elements start at 3. These indices address the element slots in the value cache.
				RuntimeIndicator indicator = CreateRuntimeIndicator(ichema, schema, _indicators.ElementCount);
				if (indicator.Location.IsOscillator) {
					//オシレータのグループに追加、無い場合はデフォルト名で新規にAddChart
					RuntimeOscillatorGroup gr;
					if (ichema.OscillatorGroup == null) {//OELが指定されていない
						// An oscillator with no declared group gets a new group of its own named
						// auto, indexed at the current group count, so two ungrouped oscillators
						// make two separate groups.
						gr = new RuntimeOscillatorGroup(null, "auto", this._oscillatorGroupSet.Count);
						AddOscillatorGroup(gr);
					}
					else {
						// The dictionary indexer throws KeyNotFoundException if the indicator
						// names a group object that is not in this schema's oscillatorGroup list.
						gr = groups[ichema.OscillatorGroup];
					}
					gr.AddOscillator(indicator);
				}
				_indicators.AddIndicator(indicator);
				indicator.CompleteCreation();
			}

			//スティッキー
			for (int i = 0; i < schema.sticky.Count; i++) {
				StickySchema sch = schema.sticky[i];
				RuntimeSticky st = CreateRuntimeSticky(sch, schema);
				_stickies.AddRuntimeSticky(st);
			}
			// Must come last, because the value cache is sized by the final element count.
			CompleteCreation();
		}
		/// <summary>
		/// Arguments are evaluated once up front, and every element's forward and content
		/// evaluators are compiled against those argument variables and values.
		/// </summary>
		private RuntimeIndicator CreateRuntimeIndicator(IndicatorSchema schema, ChartSchema chart, int index_base) {
			IndicatorDefinition def = schema.IndicatorDefinition;
			ISpecialIndicatorPaint paint = null;
			if (!def.specialPaint.IsOmitted) {
				paint = SpecialIndicatorPaintLib.GetFromName(def.specialPaint.ParseMandatoryString());
			}
			EvaluatorBuildContextWithArgs argsbuild = EvaluatorBuilderFromText.CreateContextWithArgs(chart, def.ParsedParameterDefinition, schema.Arguments, schema.args.LocationString);
			argsbuild.ResultContext.ContextType = QuoteType.instance;
			ArgumentValueFormatter formatter = new ArgumentValueFormatter(argsbuild, chart.ChartUnitName);
			IndicatorLocation location = IndicatorLocation.Parse(def.location);


			// An omitted label becomes a fixed placeholder text; otherwise argument values are
			// formatted into the label.
			RuntimeIndicator indicator = new RuntimeIndicator(schema
				, schema.label.IsOmitted ? "(名前未定義)" : formatter.Parse(schema.label)
				, location
				, argsbuild, paint);
			// Defaults to false; when true, every element below takes appearance preference 0
			// instead of the preference at its own index.
			indicator.SharesAppearance = def.sharesAppearance.ParseOptionalBool(false);
			LocalVariable[] ALVs = argsbuild.Arguments();
			BV[] ArgsValues = argsbuild.EvalArguments();
			for (int i = 0; i < def.element.Count; i++) {
				IndicatorDefinition.Element e = def.element[i];
				// An element without its own label falls back to the definition's label.
				ORText label = e.label.IsOmitted ? def.label : e.label;
				// The forward evaluator is built only when the element declares one; otherwise
				// null is passed.
				RuntimeIndicatorElement elem = new RuntimeIndicatorElement(i
					, index_base + i
					, indicator
					, label
					, e.forward.IsOmitted ? null : EvaluatorBuilderFromText.BuildStandAlone(e.forward, null, null, ALVs, ArgsValues));
				elem.Build(formatter);
				// Expression elements must yield Int or Double: AssureDoubleType wraps an Int
				// result in a conversion and throws for any other type.
				if (e.customCode.IsOmitted)
					elem.SetContentEvaluator(AssureDoubleType(EvaluatorBuilderFromText.BuildStandAlone(e.expression, null, QuoteType.instance, ALVs, ArgsValues)));
				else {
					string type = e.customCode.ParseMandatoryString();
					object o = BUtil.CreateObjectFromName(typeof(ChartDocumentBase), type);
					ICustomCodeIndicatorElement c = o as ICustomCodeIndicatorElement;
					if (c == null) {
						throw new System.FormatException(string.Format("{0}\n{1}はICustomCodeIndicatorElementを備えません", e.customCode.LocationString, type));
					}
					// The custom code receives this document, the element and the evaluated
					// arguments before it is attached to the element.
					c.Initialize(this, elem, ArgsValues);
					elem.SetContentCustomCode(c);
				}

				// Only the element with id OSCI in the definition with id MACD2 is forced to draw
				// as bars.
				if (e.id.Value == "OSCI" && def.id.Value == "MACD2") {
					elem.GraphStyle = IndicatorElementGraphStyle.Bar;
				}

				// With shared appearance, an indicator of 3 elements reads preference 0 three
				// times; otherwise its elements read preferences 0, 1 and 2.
				IDynamicPreferenceItem pref = schema.AppearancePreferences[indicator.SharesAppearance ? 0 : i];
				elem.BPenStyle = BPenStyle.Parse(pref.Value);
				elem.Visible = elem.BPenStyle.visible;
				// Indicators drawn on the price chart always use Price adjustment, which
				// GetIndicatorValue converts through the stock profile; elsewhere the element's
				// adjustFigures setting decides.
				elem.FigureAdjustment = location == IndicatorLocation.Chart ? FigureAdjustment.Price : RuntimeIndicatorElement.ParseFigureAdjustment(e.adjustFigures.ParseOptionalString(null));

				indicator.AddElement(elem, e);
			}
			return indicator;
		}

		private RuntimeSticky CreateRuntimeSticky(StickySchema schema, ChartSchema chart) {
			StickyDefinition def = schema.StickyDefinition;
			EvaluatorBuildContextWithArgs argsbuild = EvaluatorBuilderFromText.CreateContextWithArgs(chart, def.ParsedParameterDefinition, schema.Arguments, schema.args.LocationString);
			// Adds an extra string argument named unit, holding the chart unit name and numbered
			// after the declared arguments. It is defined before Arguments and EvalArguments are
			// read, so the condition and the label can refer to it.
			argsbuild.DefineArgument(new LocalVariable("unit", BT.String, argsbuild.ArgCount), new StandAloneEvaluator(new LiteralEvaluator(new BString(chart.ChartUnitName)), new EvaluatorBuildContext(null), BV.EmptyArray));
			argsbuild.ResultContext.ContextType = QuoteType.instance;
			LocalVariable[] ALVs = argsbuild.Arguments();
			BV[] ArgsValues = argsbuild.EvalArguments();
			ArgumentValueFormatter formatter = new ArgumentValueFormatter(argsbuild, chart.ChartUnitName);

			RuntimeSticky sticky;
			StickyTextStyle text_style;
			// A sticky is either a compiled condition with a formatted label, or a custom code
			// object that also supplies its own text style.
			if (def.customCode.IsOmitted) {
				EvaluatorBuildContext buildcontext = new EvaluatorBuildContext(null);
				buildcontext.Initialize(QuoteType.instance, ALVs);
				StandAloneEvaluator condition = new StandAloneEvaluator(EvaluatorBuilderFromText.Build(def.condition, buildcontext), buildcontext, ArgsValues);
				sticky = new RuntimeSticky(condition, new StringBuilderWithEvaluator(buildcontext, ArgsValues, def.ParsedLabelFormat));
				text_style = StickyTextStyle.Normal;
			}
			else {
				string type = def.customCode.ParseMandatoryString();
				object o = BUtil.CreateObjectFromName(typeof(ChartDocumentBase), type);
				ICustomCodeSticky c = o as ICustomCodeSticky;
				if (c == null) {
					throw new System.FormatException(string.Format("{0}\n{1}はICustomCodeStickyを備えません", def.customCode.LocationString, type));
				}
				sticky = new RuntimeSticky(c);
				text_style = c.TextStyle;
			}
			// Values omitted from the definition fall back to margin 0, Auto vertical alignment,
			// Center horizontal alignment and a maximum width of 512.
			sticky.Visible = true;
			sticky.TextStyle = text_style;
			sticky.Title = formatter.Parse(def.title.ParseOptionalString(""));
			sticky.Margin = def.margin.ParseOptionalInt(0);
			sticky.VAlignment = RuntimeSticky.ParseVAlignment(def.vAlignment.ParseOptionalString(""), StickyLeafVAlignment.Auto);
			sticky.HAlignment = RuntimeSticky.ParseHAlignment(def.hAlignment.ParseOptionalString(""), StickyLeafHAlignment.Center);
			sticky.MaxWidth = def.maxWidth.ParseOptionalInt(512);
			return sticky;
		}

		//スキーマのチェックイン時に呼ばれる
		private void AddOscillatorGroup(RuntimeOscillatorGroup gr) {
			this._oscillatorGroupSet.Add(gr);
		}

		//構築の最後に呼ばれ、インディケータの値のキャッシュを用意する
		public virtual void CompleteCreation() {
			// An override that skips this base leaves the value cache null; the cache holds one
			// slot per indicator element.
			_constructing = false;
			_indicatorValueCache = new IndicatorValueCache(_indicators.ElementCount);
		}

		//--抽象メソッド

		//コード上の(bindingは別)クォート値が意味するsectionを返す
		public abstract Quote SourceQuote { get; }

		//インディケータ評価状態が格納されているQuote
		public abstract Quote IndicatorEvalQuote { get; }

		//抽象メソッド。
		//context.SourceData =? DataIndex, context.ContextDataValue = SourceData[DataIndex]にする
		//substance(CurrentStock, CurrentYear)とcontext(BackwardDays,SourceData,Common_IsRising, SourceData, DataIndex, DataValue, ContextDataValue)をフィルする
		//戻り値はこのチャートが計算可能状態にあるかどうか。通常はtrue。
		protected abstract bool AdjustEvalContext(EvalContext context, int data_index);

		public abstract int LastClosePrice {
			get;
		}
		//SectionInfo、CandleInfoの取得
		public abstract ChartSectionInfo SectionInfo {
			get;
		}
		public abstract QuoteDateMap QuoteDateMap {
			get;
		}

		//各派生クラスの実装は、_sectionInfoをnullにセットすればいいよ
		public abstract void ResetSectionInfo();

		public abstract Candle GetCandleAt(CHARTPOSITION position);
		public abstract int GetDateOrTimeAt(CHARTPOSITION position);
		public abstract bool GetChartPositionAt(int raw_time, out CHARTPOSITION pos);
		public abstract int GetNextDateOrTimeAt(CHARTPOSITION position);

		//-- プロパティ

		//スキーマのチェックイン時に正しい値にセットされる
		public RuntimeIndicatorSet Indicators {
			get {
				return _indicators;
			}
		}
		public RuntimeOscillatorGroupSet OscillatorGroupSet {
			get {
				return _oscillatorGroupSet;
			}
		}

		public Stock Stock {
			get { return _stock; }
		}
		public ICustomCandlePaint CustomCandlePaint {
			get { return _customCandlePaint; }
		}

		//--メソッド

		public virtual bool IsTimeDelimiterRequired(int index, out string str) {
			str = null;
			return false;
		}

		public virtual SplitInfo FindSplitInfo(int raw_time) {
			return null;
		}

		//返り値は、時刻名。納会をxx日納会にするとか、そういう表示に使われる。
		public virtual string GetTimeLabel(int raw_time) {
			return "";
		}

		public double GetIndicatorValue(RuntimeIndicatorElement ind, CHARTPOSITION position) {
			//ソースのインデックスが-1なら計算を諦める。dataindexは未来領域であっても考慮されていることに注意
			int data_index = position.ToDataIndexSoft();
			// -1 means the position has no source candle. A non-empty Forward position still gets
			// a value when the element's FutureLength reaches past it: with 100 candles,
			// PositionInSection 2 and FutureLength 5, it reads index 100+2-5 = 97.
			if (data_index == -1) {
				if (!position.IsEmpty && position.SectionType == ChartSectionType.Forward && ind.FutureLength > position.PositionInSection)
					data_index = SectionInfo.GetDataLength() + position.PositionInSection - ind.FutureLength;
				else
					return double.NaN;
			}
			else
				data_index -= ind.FutureLength;
			// Shifted elements read an earlier candle (index 50 with FutureLength 5 reads 45); a
			// result below zero has no data and yields NaN.
			if (data_index < 0)
				return double.NaN;

			// A null result means this element has not yet been computed at this index.
			BV v = _indicatorValueCache.TryGetValue(data_index, ind.Index);
			if (v == null) {
				// If the subclass reports the chart cannot be evaluated, NaN is returned and
				// nothing is cached, so the next call tries again.
				bool success = AdjustEvalContext(_evalContext, data_index);
				if (!success)
					return double.NaN;

				// Uses the compiled expression when present and the custom code otherwise.
				BV dv = ind.Evaluator == null ? ind.CustomCode.EvalValue(_evalContext) : ind.Evaluator.Eval(_evalContext);
				BV.Let(ref v, dv); //dv==vの内容になる、Letメソッドは内容のコピーであって字義通りの代入ではない【便利注意】
				_indicatorValueCache.SetValue(data_index, ind.Index, v);
			}
			if (v.IsNil)
				return double.NaN;
			// For expression elements, AssureDoubleType guarantees the stored value is a BDouble.
			double d = ((BDouble)v).Value;
			// Price-adjusted values go through the current stock's profile, so _stock must already
			// be set.
			return ind.FigureAdjustment == FigureAdjustment.Price ? _stock.Profile.ToRealPriceD(d) : d;
		}

		public CandleExtraChart GetCandleExtraChart(CHARTPOSITION position) {
			Quote q = this.SourceQuote;
			int data_index = position.ToDataIndex();
			CandleExtraChart c = _indicatorValueCache.TryGetExtra(data_index); //returns null if not found
			if (c != null)
				return c;
			else
				c = new CandleExtraChart();

			//明日が決まってない場合、垢抜け判定ができないのでfalse
			int before = data_index - 4;
			int after = data_index + 4;

			// Both flags are false unless four candles exist on each side of this one.
			if (before < 0 || after >= q.Count)
				c.fushiHigh = c.fushiLow = false;
			else {
				// fushiHigh stays true only when this candle's High, converted with the configured
				// ask/bid mode, is strictly above the Highs of all eight neighbours: highs
				// 10,11,12,13,15,13,12,11,10 give true, while any neighbour also at 15 gives
				// false. fushiLow mirrors this with Low and less-or-equal.
				Candle that_day = q.CandleAt(data_index);
				FXCandle csbid = new FXCandle();
				csbid.Let(that_day);
				AskBid worktimedesc = VelnonexRoot.FixedPreferences.Chart.AskBidPriceMode;
				int target_high = csbid.MidToValue(that_day.High, worktimedesc);
				c.fushiHigh = true;
				for (int j = before; j <= after; j++)
					if (j != data_index && csbid.MidToValue(q.CandleAt(j).High, worktimedesc) >= target_high) {
						c.fushiHigh = false;
						break;
					}
				int target_low = csbid.MidToValue(that_day.Low, worktimedesc);
				c.fushiLow = true;
				for (int j = before; j <= after; j++)
					if (j != data_index && csbid.MidToValue(q.CandleAt(j).Low, worktimedesc) <= target_low) {
						c.fushiLow = false;
						break;
					}
			}
			// Split info is looked up only outside the FX edition, and only when a candle exists
			// at this index.
			Candle that_day2 = q.CandleAtOrNull(data_index);
			if (that_day2 != null && !VelnonexVersionInfo.IsFXEdition)
				c.splitInfo = FindSplitInfo(that_day2.RawTime);

			//パラメータによるハイライトの判定
			if (_candleExtraModifier != null && that_day2 != null)
				c.highlight = _candleExtraModifier.IsHighlight(that_day2);

			// The result, highlight included, stays cached for this index until the cache is
			// cleared; SetCurrentStock clears both the modifier and the cache.
			_indicatorValueCache.SetExtra(data_index, c);
			return c;
		}

		/// <summary>
		/// Evaluates every sticky at one data index and caches the resulting leaf list;
		/// StickyHitTest sees only lists that were built here.
		/// </summary>
		public RuntimeStickyLeafList GetRuntimeStickyLeafList(CHARTPOSITION position) {
			int data_index = position.ToDataIndex();
			RuntimeStickyLeafList list = _indicatorValueCache.TryGetRuntimeSticky(data_index); //returns null if not found
			if (list != null)
				return list;

			list = new RuntimeStickyLeafList();
			// The context is adjusted once for all stickies; if that fails, each sticky receives
			// null and decides on its own what to do.
			bool success = AdjustEvalContext(_evalContext, data_index);
			foreach (RuntimeSticky s in _stickies)
				s.CreateLeavesIfMeetCondition(this, list, data_index, success ? _evalContext : null);

			_indicatorValueCache.SetRuntimeSticky(data_index, list);
			return list;
		}

		public void SetOscillatorVisible(bool value) {
			// Only indicators located in an oscillator pane change their visibility.
			foreach (RuntimeIndicator ri in _indicators.Indicators)
				if (ri.Location.IsOscillator) {
					ri.SetVisible(value);
				}
		}

		//--サブスクライブ関連の実装-連鎖している処理の前と後における挿入メソッド-
		public void EnterLoadingStatus() {
			// ChartOpenCommand ignores open requests while a document is in the Loading state.
			ClearIndicatorValueCache();
			ResetSectionInfo();
			this._documentStatus = VelnonexDocumentStatus.Loading;
		}

		public virtual void SetCurrentStock(Stock stock) {
			this._stock = stock;
			// The modifier is dropped along with the old stock, and the cache is cleared, so
			// cached candle extras with old highlights are not reused.
			this._candleExtraModifier = null;
			ClearIndicatorValueCache();
		}

		//ドキュメントのSetCurrentStock呼び出しと実質同じだが、ドキュメントを再作成しない以下のような状況で呼ばれる。
		//「データの期間を変更する、再取得する」
		public virtual void ReloadQuote() {
			ClearIndicatorValueCache();
		}

		private void ClearIndicatorValueCache() {
			_indicatorValueCache.Clear();
		}

		//指定位置の前後にあるスティッキーのうち、pointを含むものを探す
		public bool StickyHitTest(Point point, int data_index, out RuntimeStickyLeaf leaf) {
			leaf = null;
			// Scans cached lists from data_index-15 up to data_index+14, skipping negative indices
			// and indices with no cached list. It returns the first leaf whose bounds contain the
			// point, starting from the lowest index.
			for (int i = data_index - 15; i < data_index + 15; i++) {
				if (i < 0)
					continue;
				RuntimeStickyLeafList list = _indicatorValueCache.TryGetRuntimeSticky(i);
				if (list == null)
					continue;
				for (int j = 0; j < list.Count; j++) {
					RuntimeStickyLeaf l = list.GetStickyLeafAt(j);
					if (l.Bound.Contains(point)) {
						leaf = l;
						return true;
					}
				}
			}
			return false;
		}

		//--Dispose関連
		public virtual void Dispose() {
			// Releases the indicators, the stickies and the custom candle paint, if any.
			_indicators.Dispose();
			_stickies.Dispose();
			if (_customCandlePaint != null)
				_customCandlePaint.Dispose();
		}
		public virtual void ReloadPreference() {
			if (_customCandlePaint != null)
				_customCandlePaint.ReloadPreference();
		}
		//--staticメソッドその他

		private static StandAloneEvaluator AssureDoubleType(StandAloneEvaluator src) {
			if (src.BT == BT.Int)
				return new StandAloneEvaluator(EvaluatorUtil.CreateI2D(src.BuildContext, src.Content), src.BuildContext, src.Args);
			else if (src.BT == BT.Double)
				return src;
			else
				throw new VelnonexException("Indicatorは数値でなければいけません");
		}

		/// <summary>
		/// 最終的に値を格納した後、派生クラスはこのメソッドを呼び出してください。
		/// 
		/// メソッドを呼べばサブスクライブ処理は終わりです。
		/// </summary>
		protected void OnSubscribeComplete() {
			// Values computed while loading are discarded, so later queries recompute against the
			// final quotes.
			_indicatorValueCache.Clear();

			if (_customCandlePaint != null)
				_customCandlePaint.SetChartDataSource(this);

			FreeLineSerializeUtil.Init();
			string ser = FreeLineSerializeUtil.GetValue(_stock, _schema.ChartUnit, _schema.ChartScale);
			// An empty string keeps the current lines. The saved text is parsed into a separate
			// set first, so an exception while parsing leaves the existing lines untouched.
			if (ser.Length > 0) {
				FreeLineSet set = new FreeLineSet();
				set.FillByString(ser, SourceQuote);
				_freeLineSet.Clear();
				foreach (FreeLine fl in set) {
					_freeLineSet.AddFreeLine(fl);
				}
			}
		}

		public virtual void ClearFreeLineSet() {
			_freeLineSet.Clear();
		}

		//これをオーバーライドして描画するトレンドライン追加時の反応。IChartViewContent.OnFreeLineAddedで呼ばれる
		public virtual void OnFreeLineAdded(FreeLine newline) {
		}

		//これをオーバーライドして描画するトレンドライン削除時の反応。ViewContentで呼ばれる
		public virtual void OnFreeLineRemoved(FreeLine removedline) {
		}
	}
}
