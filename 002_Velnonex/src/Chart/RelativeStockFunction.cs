/*
 * Holds a reference stock, a pen style and a body. From these it builds a chart-located runtime
 * indicator whose single element plots the body's value for that stock, rescaled by
 * ReferencingStockEvaluator.
 */
namespace Velnonex.Chart {
	using Poderosa;
	using Poderosa.Preferences;
	using Poderosa.UI;
	using Poderosa.Util.Drawing;
    using Velnonex.Evaluators;
	using Velnonex.Data;
	using Velnonex.Values;
	using Velnonex.Drawing;

	using Brarevan.ORT;

    public class RelativeStockFunction {
        private Stock _stock;
        private BPenStyle _penStyle;
        private BInternalExecution _body;

        public RelativeStockFunction() {
        }

        //public
        public Stock Stock {
            get {
                return _stock;
            }
            set {
                _stock = value;
            }
        }
        public BPenStyle PenStyle {
            get {
                return _penStyle;
            }
            set {
                _penStyle = value;
            }
        }
        public BInternalExecution Body {
            get {
                return _body;
            }
            set {
                _body = value;
            }
        }
        /// <summary>
        /// Stock and Body are read when this is called, so they should be set first. Each call
        /// creates a new evaluator, so each indicator fixes its own conversion ratio on first
        /// evaluation. The one element is made visible and drawn with the stored pen style.
        /// </summary>
        public RuntimeIndicator CreateRuntimeIndicator(Quote quote, int ind_base_index, int comparingDateTime) {
			RuntimeIndicator ri = new RuntimeIndicator(null, "相対化チャート", IndicatorLocation.Chart, null, null);
			RuntimeIndicatorElement rie = new RuntimeIndicatorElement(0, ind_base_index, ri, default(ORText), null);
			rie.SetContentEvaluator(new StandAloneEvaluator(new Velnonex.Chart.ReferencingStockEvaluator(_stock, quote, comparingDateTime, _body), new EvaluatorBuildContext(null), BV.EmptyArray));
			ri.AddElement(rie, null);
			rie.Visible = true;
			rie.BPenStyle = _penStyle;
			
			return ri;
        }
	}
}
