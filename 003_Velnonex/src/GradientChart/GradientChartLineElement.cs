/*
 * Summarizes one chart column: whether any of its candles had data, its time, its low-to-high
 * price range, a trailing average, a per-price saturation map and indicator values. The
 * constructor takes the group's first candle, and Update widens the range with later candles. The
 * image class then fills in TrailSource, SatuationMap and IndicatorValues.
 */
using System;
using Velnonex.Values;

namespace Velnonex.GradientChart
{
    class GradientChartLineElement
    {
        private bool _valid;
        private int _index;
        private int _time;
        private int _minValue;
        private int _maxValue;
        private float _trailSource;
        private PricePointInfo[] _satuationMap;
        private double[] _indicatorValues;


        /// <summary>
        /// A null or nil first candle leaves the element invalid, with Time, MinValue and MaxValue
        /// at 0; a later Update with data makes it valid but leaves Time at 0.
        /// </summary>
        public GradientChartLineElement(int index, Candle candle)
        {
            _index = index;

            if (null != candle && !candle.IsNil)
            {
                _time = candle.RawTime;
                _minValue = candle.Low;
                _maxValue = candle.High;
                _valid = true;
            }
            else
            {
                _valid = false;
            }

        }

        public bool Valid
        {
            get { return _valid; }
        }


        public int Time
        {
            get { return _time; }
        }


        public int Index
        {
            get { return _index; }
        }

        public int MinValue
        {
            get { return _minValue; }
            set { _minValue = value; }
        }


        public int MaxValue
        {
            get { return _maxValue; }
            set { _maxValue = value; }
        }

        public float TrailSource
        {
            get { return _trailSource; }
            set { _trailSource = value; }
        }

        public PricePointInfo[] SatuationMap
        {
            get { return _satuationMap; }
            set { _satuationMap = value; }
        }

        public double[] IndicatorValues
        {
            get { return _indicatorValues; }
            set { _indicatorValues = value; }
        }

        public bool ContainsPrice(float price)
        {
            float min_value = _minValue;
            float max_value = _maxValue;

            return min_value <= price && price <= max_value;
        }

        /// <summary>
        /// Nil candles are ignored; the first non-nil candle replaces the range of an invalid
        /// element instead of merging with its zero values.
        /// </summary>
        public void Update(Candle candle)
        {
            if (!candle.IsNil)
            {
                if (_valid)
                {
                    _minValue = Math.Min(_minValue, candle.Low);
                    _maxValue = Math.Max(_maxValue, candle.High);
                }
                else
                {
                    _minValue = candle.Low;
                    _maxValue = candle.High;
                }
                _valid = true;
            }
        }

        /// <summary>
        /// Expects SatuationMap to be set and sorted by ascending price, as CompactPricePointInfo
        /// leaves it. Returns the first entry at or above price, or null when every entry is below
        /// it.
        /// </summary>
        public PricePointInfo FindPointInfo(int price)
        {
            foreach (PricePointInfo ppi in _satuationMap)
            {
                if (ppi.price >= price)
                {
                    return ppi;
                }
            }
            return null;
        }


        /// <summary>
        /// While the map is built, score holds the +1/-1 edge weight and then the running count;
        /// satuation holds the derived value from 0.5 to 1.0.
        /// </summary>
        public class PricePointInfo
        {
            public int price;
            public int score;
            public float satuation;

            public PricePointInfo(int price_, int score_)
            {
                price = price_;
                score = score_;
            }
        }
    }
}
