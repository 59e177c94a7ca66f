/*
 * Flattens a chart's runtime indicators and their elements into two lists in add order. Element
 * positions therefore follow indicator order first, then each indicator's own element order. The
 * set offers counts, lookup by position, an aggregate future length and a cached array of special
 * painters. Dispose disposes each indicator, which in turn disposes its elements.
 */
using System;
using System.Collections.Generic;
using Velnonex.Values;
using Velnonex.Environment;
using Brarevan.ORT;
using Velnonex.Script;
using Velnonex.Values.BuiltIn;

namespace Velnonex.Chart {
	public class RuntimeIndicatorSet : IDisposable {	
		private List<RuntimeIndicator> _indicators;
		private List<RuntimeIndicatorElement> _elements;
		private ISpecialIndicatorPaint[] _specialPaints;

		public int ElementCount {
			get {return _elements.Count;}
        }
        public int VisibleElementCount {
			get {
				int c=0;
				foreach(RuntimeIndicatorElement e in _elements) {
					if(e.Visible) c++;
				}
				return c;
			}
		}
        public RuntimeIndicatorSet() {
			_elements = new List<RuntimeIndicatorElement>();
			_indicators = new List<RuntimeIndicator>();
        }

		public void AddIndicator(RuntimeIndicator ind) {
			_indicators.Add(ind);

			// Copies the indicator's elements as they are at this moment, so elements added to
			// that indicator later do not appear here.
			_elements.AddRange(ind);
		}
		public void ClearPens() {
			foreach(RuntimeIndicatorElement e in _elements) {
				e.ClearPen();
			}
		}

        public IEnumerable<RuntimeIndicator> Indicators {
            get { return _indicators; }
        }
        public IEnumerable<RuntimeIndicatorElement> Elements {
            get { return _elements; }
        }

		public RuntimeIndicator GetIndicatorAt(int index) {
			return _indicators[index];
		}
		public RuntimeIndicatorElement GetElementAt(int index) {
			return _elements[index];
		}

		/// <summary>
		/// Only indicators with at least one visible element count, and each indicator's own value
		/// already ignores hidden elements.
		/// </summary>
		public int FutureLength {
			get {
				int l=0;
				foreach(RuntimeIndicator ind in _indicators) {
					if(ind.VisibleAny) l = Math.Max(l,ind.FutureLength);
				}
				return l;
			}
		}
		/// <summary>
		/// Built on the first call and cached, so indicators added afterwards are not reflected;
		/// the array is empty when no indicator has a painter.
		/// </summary>
		public ISpecialIndicatorPaint[] GetSpecialIndicatorPaints() {
			if(_specialPaints==null) {
				List<ISpecialIndicatorPaint> a = new List<ISpecialIndicatorPaint>();
				foreach(RuntimeIndicator ind in _indicators) {
					if(ind.SpecialIndicatorPaint!=null) a.Add(ind.SpecialIndicatorPaint);
				}
				_specialPaints = a.ToArray();
			}
			return _specialPaints;
		}

		public void Dispose() {
			foreach(RuntimeIndicator ind in _indicators) ind.Dispose();
		}
	}
}
