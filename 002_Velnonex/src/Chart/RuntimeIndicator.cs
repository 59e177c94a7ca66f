/*
 * Holds one live instance of an indicator schema. It keeps the indicator's elements in order, the
 * argument context used to evaluate its parameters, its placement, an optional special painter,
 * and the oscillator group it belongs to. Elements are added through AddElement while building,
 * and CompleteCreation marks the end of building after the painter has checked itself. Later,
 * ReloadPreference applies changed parameters, appearance and labels to the elements and clears
 * their cached values. The aggregate properties combine element visibility and future lengths.
 */
using System;
using System.Collections.Generic;
using Velnonex.Values;
using Velnonex.Environment;
using Velnonex.Script;
using Velnonex.Drawing;

namespace Velnonex.Chart {
	public class RuntimeIndicator : IDisposable, IEnumerable<RuntimeIndicatorElement> {
		private IndicatorSchema _schema;
		private bool _creationCompleted;
		/// <summary>
		/// When true, every element takes its appearance from the first appearance preference
		/// rather than from one preference per element.
		/// </summary>
		private bool _sharesAppearance;

		private string _label;	
		private IndicatorLocation _location;
		private List<RuntimeIndicatorElement> _elements;
		/// <summary>
		/// Re-evaluated in ReloadPreference to obtain fresh parameter values.
		/// </summary>
		private EvaluatorBuildContextWithArgs _argContext;
		private ISpecialIndicatorPaint _specialPaint;
		
		public RuntimeIndicator(IndicatorSchema schema,string label,IndicatorLocation loc,EvaluatorBuildContextWithArgs args,ISpecialIndicatorPaint special_paint) {
			_schema = schema;
			_creationCompleted = false;
			_elements = new List<RuntimeIndicatorElement>();
			_argContext = args;
			_location = loc;
			_label = label;
			_specialPaint = special_paint;
		}

		public int ElementCount {
			get {return _elements.Count;}
		}
        public bool CreationComplted {
            get { return _creationCompleted; }
        }
        public IndicatorSchema SourceSchema {
            get { return _schema; }
        }
        public IndicatorLocation Location {
            get { return _location; }
        }
        public EvaluatorBuildContextWithArgs EvaluatorContext {
            get { return _argContext; }
        }
        public ISpecialIndicatorPaint SpecialIndicatorPaint {
            get { return _specialPaint; }
		}

		private RuntimeOscillatorGroup _oscillatorGroup;

        public string Label {
            get { return _label; }
            set { _label = value; }
        }
        public bool SharesAppearance {
			get {return _sharesAppearance;}
			set {_sharesAppearance = value;}
        }
        public RuntimeOscillatorGroup OscillatorGroup {
            get { return _oscillatorGroup; }
        }
        public void SetParentOscillatorGroup(RuntimeOscillatorGroup og) {
            _oscillatorGroup = og;
        }

        /// <summary>
        /// Add order sets the position used by ElementAt and by the appearance preference lookup in
        /// ReloadPreference. The special painter, if any, also receives the element together with
        /// its definition.
        /// </summary>
        public void AddElement(RuntimeIndicatorElement e, IndicatorDefinition.Element s) {
            _elements.Add(e);
            if (_specialPaint != null) _specialPaint.AddElement(e, s);
        }

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return _elements.GetEnumerator();
		}
		IEnumerator<RuntimeIndicatorElement> IEnumerable<RuntimeIndicatorElement>.GetEnumerator() {
			return _elements.GetEnumerator();
		}
		public RuntimeIndicatorElement ElementAt(int index) {
			return _elements[index];
		}
				
		/// <summary>
		/// The painter check runs before the flag is set.
		/// </summary>
		public void CompleteCreation() {
			if(_specialPaint!=null)_specialPaint.CheckComplete();
			_creationCompleted = true;
        }

		public void ReloadPreference(ChartPreferenceUpdateInfo info,IndicatorValueCache valueCache,StringBuilderWithParameter parser) {
			if (info.UpdatedParameters || info.ContainsLocalIndicator(_schema.name.ParseMandatoryString())) {
				if (info.UpdatedParameters) {
					// The new values are copied in place into the Args array of the first
					// element's evaluator only, so that evaluator sees them without being rebuilt.
					// This needs at least one element, and at least as many results as that array
					// has slots.
					BV[] ret=_argContext.EvalArguments();
					if (_elements[0].Evaluator != null) {
						BV[] args = _elements[0].Evaluator.Args;
						for (int i = 0; i < args.Length; i++) args[i] = ret[i];
					}
				}
			}

			for (int i = 0; i < _elements.Count; i++) {
				RuntimeIndicatorElement e = _elements[i];
				if(info.UpdatedAppearance){
					// Non-shared appearance uses the element's own position, so the third element
					// (i = 2) reads preference 2; shared appearance reads preference 0 for every
					// element.
					IDynamicPreferenceItem item = _schema.AppearancePreferences[_sharesAppearance?0:i];
					// Assigning the style drops the element's cached pen and resets its visibility
					// from the style.
					e.BPenStyle = BPenStyle.Parse(item.Value);
				}
				if (info.UpdatedParameters || info.UpdatedLabel) {
					// Only the label is rebuilt here; the future length is left unchanged.
					e.BuildSelective(parser,info.UpdatedLabel,false);
					if (info.UpdatedParameters) {
						// Cached values for this element's global index are cleared, so they are
						// recomputed with the new parameters.
						valueCache.ClearByIndicatorIndex(e.Index);
					}
				}
			}			
		}

		/// <summary>
		/// Gives the largest future length among visible elements only. A visible element of 3 and
		/// a hidden one of 10 give 3; with no visible elements the result is 0.
		/// </summary>
		public int FutureLength {
			get {
				int l=0;
				foreach(RuntimeIndicatorElement e in _elements) {
					if(e.Visible) l = Math.Max(l,e.FutureLength);
				}
				return l;
			}
        }
        public bool VisibleAny {
			get {
				foreach(RuntimeIndicatorElement e in _elements) {
					if(e.Visible) return true;
				}
				return false;
			}
        }
        public void SetVisible(bool value) {
            foreach (RuntimeIndicatorElement e in _elements)
                e.Visible = value;
        }
		
        /// <summary>
        /// Elements release their pens first, and then the special painter is disposed.
        /// </summary>
        public void Dispose() {
            foreach (RuntimeIndicatorElement e in _elements) e.Dispose();
            if (_specialPaint != null) _specialPaint.Dispose();
        }

        private void ClearPen() {
            foreach (RuntimeIndicatorElement e in _elements)
                e.ClearPen();
        }
    }
}
