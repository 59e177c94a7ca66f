/*
 * Groups oscillator indicators that share one panel. The first oscillator added fixes the group's
 * location, and later ones must use the same location instance. MinValue, MaxValue and
 * ValidValueExists are set from outside and drive the axis label strings when the location
 * requires a value check; fixed-range locations supply their preset labels instead. The height
 * preference comes from the group's schema or, for a group without one, from the parent schema's
 * table of implicit groups.
 */
using System;
using System.Collections.Generic;
using Velnonex.Script;
using Velnonex.Values;
using Velnonex.Environment;

namespace Velnonex.Chart {
	public class RuntimeOscillatorGroup {
		private OscillatorGroupSchema _source;
		private string _id;
		private int _index;

        private IndicatorLocation _location;
		private List<RuntimeIndicator> _indicators;
		private double _minValue,_maxValue;
		/// <summary>
		/// Assigned by callers; while false, data-driven locations show empty bound labels.
		/// </summary>
		bool _validValueExists;


		public RuntimeOscillatorGroup(OscillatorGroupSchema gr,string id,int index) {
			_source = gr;
			_id = id;
			_index = index;
        }

        public int Index {
            get { return _index; }
        }
        public IndicatorLocation IndicatorLocation {
            get { return _location; }
		}
        public IEnumerable<RuntimeIndicator> Oscillators {
            get { return _indicators; }
		}
        public double MinValue {
            get { return _minValue; }
            set { _minValue = value; }
        }
        public double MaxValue {
            get { return _maxValue; }
            set { _maxValue = value; }
        }
        public bool ValidValueExists {
            get { return _validValueExists; }
            set { _validValueExists = value; }
        }
        
        public int Height {
			get {
                DynamicPreferenceItemImpl item = GetHeightPreferenceItem();
                return Poderosa.ParseUtil.ParseInt(item.Value, VelnonexRoot.FixedPreferences.Chart.ChartDrawingSettings.oscillatorDefaultHeight.V);
            }
        }
        /// <summary>
        /// Reads the first oscillator's schema, so the group must hold at least one; the definition
        /// id is used when the label is omitted.
        /// </summary>
        public string Text {
			get {
				IndicatorSchema schema = _indicators[0].SourceSchema;
				if(!schema.label.IsOmitted)
					return schema.label.ParseMandatoryString();
				else
					return schema.IndicatorDefinition.id.ParseMandatoryString();
			}
		}
		public bool VisibleAny {
			get {
				foreach(RuntimeIndicator ind in _indicators)
					if(ind.VisibleAny)
						return true;
				return false;
			}
		}

        /// <summary>
        /// Locations are compared by reference, so adding an Os0s oscillator to a group that began
        /// with Os100p throws. Each added indicator also gets a back-reference to this group.
        /// </summary>
        public void AddOscillator(RuntimeIndicator ind) {
            if (_indicators == null) {
                _indicators = new List<RuntimeIndicator>();
                _location = ind.Location;//ここだけしか代入しない
			}
			else if(_location!=ind.Location)
				throw new VelnonexException("異種のオシレータは混在できません");
			

			_indicators.Add(ind);
			ind.SetParentOscillatorGroup(this);
		}

		public string MaxValueString {
			get {
				if (!_location.ValueCheckRequired) return _location.MaxValueString;
				if (!_validValueExists) return "";
				// F0 rounds to a whole number, so 87.6 shows as "88".
				return _maxValue.ToString("F0");
			}
        }
        public string MinValueString {
			get {
				if (!_location.ValueCheckRequired) return _location.MinValueString;
				if (!_validValueExists) return "";
				return _minValue.ToString("F0");
			}
        }

		/// <summary>
		/// A group built from a schema uses that schema's height info. Otherwise the entry keyed by
		/// the first indicator's schema is looked up, and it is left at its default value when no
		/// entry exists.
		/// </summary>
		public DynamicPreferenceItemImpl GetHeightPreferenceItem() {
			if (_source != null)
				return _source.HeightInfo;
			else {
                RuntimeIndicator ind= _indicators[0];
                DynamicPreferenceItemImpl ret;
                ind.SourceSchema.Parent.OscillatorHeightInfoForImplicitGroup.TryGetValue(ind.SourceSchema, out ret);
                return ret;
			}
		}
	}
}
