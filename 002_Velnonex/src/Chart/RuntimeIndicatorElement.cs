/*
 * Represents one drawable line of a runtime indicator. It keeps its position within its indicator
 * and in the whole chart, the label expression and its resolved text, and the pen style, focus and
 * visibility. Its content comes from either an evaluator or custom code. Build resolves the label
 * and the future length. Setting the style or focus discards the lazily created pen, which
 * GetPenFor recreates on the next draw, and Dispose releases it.
 */
using System;
using Brarevan.ORT;
using Velnonex.Values;
using Velnonex.Script;
using Velnonex.Drawing;
using Velnonex.Environment;

namespace Velnonex.Chart {
	public class RuntimeIndicatorElement : IDisposable {
		/// <summary>
		/// _localIndex selects this element's definition and appearance preference within its
		/// container; _index is the chart-wide index used by the value cache.
		/// </summary>
		private int _localIndex,_index;

		private ORText _labelExpr;
		private string _label;
		private bool _focused,_visible;
		private BPenStyle _penStyle;
		private ICustomCodeIndicatorElement _customCode;
		private StandAloneEvaluator _evaluator;
		private RuntimeIndicator _container;
		private FigureAdjustment _figureAdjustment;
		private IndicatorElementGraphStyle _graphStyle;

		/// <summary>
		/// May be null, in which case the future length is 0.
		/// </summary>
		private StandAloneEvaluator _futureLengthEvaluator;
        private int _futureLength;

		private PolyPen _pen;

		public RuntimeIndicatorElement(int local_index,int index,RuntimeIndicator container,ORText label_expr,StandAloneEvaluator futureLengthEvaluator) {
			_localIndex = local_index;
			_index = index;
			_container = container;
			_labelExpr = label_expr;
			_futureLengthEvaluator = futureLengthEvaluator;
		}
		public void SetContentEvaluator(StandAloneEvaluator ev) {
			_evaluator = ev;
		}
        public void SetContentCustomCode(ICustomCodeIndicatorElement cc) {
            _customCode = cc;
        }

		public void Build(StringBuilderWithParameter parser) {
            // Evaluated with a fresh, empty EvalContext; the result is cast to BInt, so any other
            // result type throws.
            _futureLength = _futureLengthEvaluator == null ? 0 : ((BInt)_futureLengthEvaluator.Eval(new EvalContext())).Value;
			_label = parser.Parse(_labelExpr);
        }
        /// <summary>
        /// Lets ReloadPreference refresh the label alone without re-evaluating the future length.
        /// </summary>
        public void BuildSelective(StringBuilderWithParameter parser, bool build_label, bool build_future) {
            if (build_future)
                _futureLength = (_futureLengthEvaluator == null ? 0 : ((BInt)_futureLengthEvaluator.Eval(new EvalContext())).Value);
            if (build_label)
                _label = parser.Parse(_labelExpr);
        }

        public BPenStyle BPenStyle {
			get {return _penStyle;}
			// Clearing the pen first makes the next GetPenFor use the new style. Visibility is
			// also reset from the style, which overrides any earlier Visible assignment.
			set{
				ClearPen();
				_penStyle = value;
				_visible = _penStyle.visible;
            }
        }
        public bool Focused {
			get {return _focused;}
			// A focused element is drawn with a bolder pen, so the cached pen is dropped.
			set {ClearPen(); _focused=value;}
        }
		public bool Visible {
			get {return _visible;}
			set {_visible = value;}
        }
        public FigureAdjustment FigureAdjustment {
            get { return _figureAdjustment; }
            set { _figureAdjustment = value; }
        }
        public IndicatorElementGraphStyle GraphStyle {
            get { return _graphStyle; }
            set { _graphStyle = value; }
        }
        public int Index {
            get { return _index; }
        }
        public string Label {
            get { return _label; }
        }
        public int FutureLength {
            get { return _futureLength; }
        }
        public StandAloneEvaluator Evaluator {
            get { return _evaluator; }
        }
        public ICustomCodeIndicatorElement CustomCode {
			get {return _customCode;}
        }
        public RuntimeIndicator Container {
			get {return _container;}
        }

        public IndicatorDefinition.Element SourceSchema {
			get {return _container.SourceSchema.IndicatorDefinition.element[_localIndex];}
		}
		/// <summary>
		/// The pen is created once and cached, using a bolder style when focused. Later calls reuse
		/// it, even with a different drawing mode, until ClearPen runs.
		/// </summary>
		public PolyPen GetPenFor(ChartDrawing cd) {
			if(_pen==null) {
				BPenStyle s = _penStyle;
				if(_focused) s = s.Bolder();
				_pen = s.CreatePolyPen(cd.DrawingMode);
			}
			return _pen;
        }
		/// <summary>
		/// Uses the same index rule as ReloadPreference: shared appearance reads preference 0,
		/// otherwise the element's local index.
		/// </summary>
		public IDynamicPreferenceItem GetAppearancePreferenceItem() {
			IndicatorSchema schema = _container.SourceSchema;
			return _container.SharesAppearance?
				schema.AppearancePreferences[0]:
				schema.AppearancePreferences[_localIndex];
		}
		public void Dispose() {
			ClearPen();
		}
        /// <summary>
        /// After the first call _pen is null, so repeated calls dispose nothing further.
        /// </summary>
        public void ClearPen() {
            if (_pen != null) _pen.Dispose();
            _pen = null;
        }
		public static FigureAdjustment ParseFigureAdjustment(string value) {
			// Only the exact string "price" maps to Price; any other value, including "Price",
			// gives None.
			return value == "price" ? FigureAdjustment.Price : FigureAdjustment.None;
		}
	}
}
