/*
 * Defines a fixed set of shared indicator placement kinds. Each kind pairs a value formatter with
 * three flags: oscillator, whether its value range must be checked against data, and symmetry. The
 * static constructor builds every instance once, and Parse maps a script text value to one of
 * them, so callers can compare locations by reference. The two fixed-range oscillator kinds also
 * carry a preset minimum and maximum with their axis labels, attached through InitFixedOscillator
 * while they are built.
 */
using System;
using Velnonex.Script;
using Velnonex.Values;
using Brarevan.ORT;
using Velnonex.Data;

namespace Velnonex.Chart {
	public class IndicatorLocation {
		/// <summary>
		/// The profile argument lets a formatter choose its precision per stock.
		/// </summary>
		private delegate string FigureFormatter(double value,AbstractStockProfile prof);

		private FigureFormatter _figureFormatter;
		private bool _isOscillator, _valueCheckRequired, _isSymmetric;

		private double _minValue,_maxValue;
		private string _minValueString,_maxValueString;

		private IndicatorLocation(FigureFormatter ff,bool oscillator,bool valueCheckRequired,bool symmetric) {
			_figureFormatter = ff;
            _isOscillator = oscillator;
            _valueCheckRequired = valueCheckRequired;
            _isSymmetric = symmetric;
        }
        
        /// <summary>
        /// Runs the formatter chosen in the static constructor; for example, the plain formatter
        /// turns 12.3456 into "12.35", or into "12.3456" when the profile has the F4 flag.
        /// </summary>
        public string FormatForFigure(double value,AbstractStockProfile prof) {
            return _figureFormatter.Invoke(value, prof);
		}

        /// <summary>
        /// Set only for the fixed-range oscillator kinds; for every other kind these stay at their
        /// defaults of 0 and null.
        /// </summary>
        public double MinValue {
            get { return _minValue; }
		}
        public double MaxValue {
            get { return _maxValue; }
        }
        public string MinValueString {
            get { return _minValueString; }
        }
        public string MaxValueString {
            get { return _maxValueString; }
        }
		
		/// <summary>
		/// Returns this so the static constructor can build and configure a fixed oscillator in a
		/// single expression.
		/// </summary>
		private IndicatorLocation InitFixedOscillator(double min,string mins,double max,string maxs) {
			_minValue = min;
			_minValueString = mins;
			_maxValue = max;
			_maxValueString = maxs;
			return this;
		}

        
        /// <summary>
        /// Single shared instances, created once in the static constructor; Parse returns these
        /// same objects every time.
        /// </summary>
        private static IndicatorLocation _chart,_volume,_figure,_os100p,_os100ps,_os0ps,_os0s,_os0;

		public static IndicatorLocation Chart {
			get{return _chart;}
		}
        public static IndicatorLocation Volume {
            get { return _volume; }
        }
        public static IndicatorLocation Figure {
            get { return _figure; }
        }
        public static IndicatorLocation Os100p {
            get { return _os100p; }
        }
        public static IndicatorLocation Os100ps {
            get { return _os100ps; }
        }
        public static IndicatorLocation Os0ps {
            get { return _os0ps; }
        }
        public static IndicatorLocation Os0s {
            get { return _os0s; }
        }

        static IndicatorLocation() {
            FigureFormatter plainFormatter = delegate(double value, AbstractStockProfile prof) {
                // With F4 set on the profile, 1.23456 gives "1.2346"; without it, "1.23".
                return value.ToString((prof.Flags & StockProfileFlags.F4) != 0 ? "F4" : "F2");
            };
            FigureFormatter percentFormatter = delegate(double value, AbstractStockProfile prof) {
                // Scales a fraction to a percentage with no sign, so 0.25 gives "25.00"; the
                // profile is ignored.
                return (value * 100).ToString("F2");
            };
            FigureFormatter percentSignFormatter = delegate(double value, AbstractStockProfile prof) {
                // Same scaling with a trailing percent sign, so 0.25 gives "25.00%".
                return String.Format("{0:F2}%", value * 100);
            };
            _chart = new IndicatorLocation(plainFormatter, false, true, false);
            _volume = new IndicatorLocation(plainFormatter, false, true, false);
            _figure = new IndicatorLocation(plainFormatter, false, false, false);
            // A fixed 0 to 1 range shown as 0% to 100%, so no value check against data is needed.
            _os100p = new IndicatorLocation(percentFormatter, true, false, false).InitFixedOscillator(0, "0%", 1, "100%");
            // Symmetric fixed range from -1 to 1, shown as -100% to 100%.
            _os100ps = new IndicatorLocation(percentFormatter, true, false, true).InitFixedOscillator(-1, "-100%", 1, "100%");
            // These kinds have no preset range and require a value check, so their bounds come
            // from the plotted data.
            _os0ps = new IndicatorLocation(percentSignFormatter, true, true, true);
            _os0s = new IndicatorLocation(plainFormatter, true, true, true);
            _os0 = new IndicatorLocation(plainFormatter, true, true, false);
        }

        public bool IsOscillator {
            get { return _isOscillator; }
        }
        public bool ValueCheckRequired {
            get { return _valueCheckRequired; }
        }
        public bool IsSymmetric {
            get { return _isSymmetric; }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "Chart" is not accepted. Any unmatched value
        /// throws a VelnonexException that includes the text's location string and its value.
        /// </summary>
        public static IndicatorLocation Parse(IORText text) {
			string v = text.Value;
			if(v=="chart")
				return _chart;
			else if(v=="volume")
                return _volume;
            else if (v == "figure")
                return _figure;
            else if(v=="os100%")
				return _os100p;
			else if(v=="os100%s")
				return _os100ps;
			else if(v=="os0%s")
				return _os0ps;
			else if(v=="os0s")
				return _os0s;
			else if(v=="os0")
				return _os0;
			else
				throw new VelnonexException(String.Format("{0} {1} はlocationの値として不正です",text.LocationString,text.Value));
		}
	}
}
