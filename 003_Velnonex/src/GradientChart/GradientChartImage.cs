/*
 * Renders a candle series into a bitmap where each pixel column summarizes a group of _scale
 * candles as a vertical coloured band, with price grid lines, quarter or day separators, indicator
 * traces and text labels. UpdateAll clears the column list and calls UpdateLines. UpdateLines
 * reads candles from the data source, builds one GradientChartLineElement per group, and finalizes
 * each with a trailing average and a per-price saturation map. When the overall price range
 * changes, the translators are rebuilt and the bitmap is cleared and redrawn from column zero;
 * otherwise drawing starts at the caller's offset. Pixels are written directly into locked bitmap
 * memory, and text is drawn with Graphics only after the bits are unlocked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

using Velnonex.Chart;
using Velnonex.Data;
using Velnonex.Forms;
using Velnonex.Values;

namespace Velnonex.GradientChart
{
    /// <summary>
    /// Owns the bitmap and font it creates in the constructor; Dispose releases both.
    /// </summary>
    class GradientChartImage
    {
        private IChartDataSourceBase _data;
        /// <summary>
        /// Number of candles merged into one pixel column; the parameterless UpdateAll divides the
        /// display length by it to get the column count.
        /// </summary>
        private int _scale;
        private ChartModeT _chartMode;
        /// <summary>
        /// When set, saturation is averaged with neighbouring columns, and an update with an
        /// unchanged range starts drawing one column further left.
        /// </summary>
        private bool _averageSatuation;

        /// <summary>
        /// Price range of all valid columns from the last update; any change forces a translator
        /// rebuild and a full redraw.
        /// </summary>
        private int _minValue;
        private int _maxValue;
        /// <summary>
        /// One element per column, and each element's Index equals its position here;
        /// UpdateTrailSource, DrawLine and CalcSofHSV rely on that.
        /// </summary>
        private List<GradientChartLineElement> _elements;
        /// <summary>
        /// Maps a price to a pixel row, with higher prices on smaller rows, and back through
        /// Inverse.
        /// </summary>
        private LinearTranslator _valueTranslator;
        /// <summary>
        /// Maps a pixel row to the hue value passed to FromHSV.
        /// </summary>
        private LinearTranslator _hueTranslator;
        private GraphScaleUnit _scaleUnit;

        private int _width;
        private int _height;
        private Bitmap _image;
        private Font _font;

        private EvalContext _evalContext;

        /// <summary>
        /// Number of valid earlier columns, including the current one, averaged into TrailSource.
        /// </summary>
        private const int _trailLength = 60;
        /// <summary>
        /// Extra bitmap width to the right of the plot, holding the price text.
        /// </summary>
        private const int _priceLabelWidth = 40;
        /// <summary>
        /// Extra bitmap height below the plot, holding the time text.
        /// </summary>
        private const int _dateLabelHeight = 16;

        /// <summary>
        /// Target pixel spacing between price grid lines, used to pick the scale unit.
        /// </summary>
        private const float _priceScaleHeight = 20.0f;


        private static Color _priceLineColor = Color.Green;
        private static Color _timeLineColor = Color.LightGreen;


        private static int[] intraday_times = new int[] { 32400, 36000, 39600, 45000, 46800, 50400, 54000 };
        private static string[] intraday_labels = new string[] {
            "9", "10", "11", "", "13", "14", "15"
        };

        public enum ChartModeT
        {
            Daily,
            Hourly
        }





        public GradientChartImage(IChartDataSourceBase data, int scale, Quote.QuoteUnit unit, int width, int height)
        {
            _data = data;
            _scale = scale;
            _width = width;
            _height = height;

            _elements = new List<GradientChartLineElement>();
            // Any unit other than Hourly gives Daily mode.
            _chartMode = (unit == Velnonex.Values.Quote.QuoteUnit.Hourly) ? ChartModeT.Hourly : ChartModeT.Daily;

            _font = new Font(FontFamily.GenericMonospace, 8.0f);
            // The plot area is width by height; the bitmap adds the label margins, so columns at
            // or beyond width and rows at or beyond height hold only text.
            _image = new Bitmap(width + _priceLabelWidth, height + _dateLabelHeight, PixelFormat.Format32bppArgb);

            _evalContext = new EvalContext();
            _evalContext.CurrentStock = new StockRef(_data.Stock);

        }

        public bool AverageSatuation
        {
            get { return _averageSatuation; }
            set { _averageSatuation = value; }
        }

        public Font LabelFont
        {
            get { return _font; }
        }


        public Bitmap Bitmap
        {
            get { return _image; }
        }

        public IChartDataSourceBase DataSource
        {
            get { return _data; }
        }

        /// <summary>
        /// Yields the Time of the first and last columns, or 0 for both when no columns exist; an
        /// invalid column reports a Time of 0.
        /// </summary>
        public void GetDateTimeRange(out int start, out int end)
        {
            if (0 == _elements.Count)
            {
                start = 0;
                end = 0;
                return;
            }

            start = _elements[0].Time;
            end = _elements[_elements.Count - 1].Time;
        }

        public GradientChartLineElement GetLineElementAt(int index)
        {
            return _elements[index];
        }


        /// <summary>
        /// Releases the bitmap and font created in the constructor; the instance cannot draw
        /// afterward.
        /// </summary>
        public void Dispose()
        {
            _image.Dispose();
            _font.Dispose();
        }

        //
        // データを全更新する
        //
        public void UpdateAll(CHARTPOSITION pos, int head_space_width, int content_width)
        {
            ClearData();
            UpdateLines(head_space_width, pos, content_width);
        }

        //
        // 全データを更新する
        //
        public void UpdateAll()
        {
            ClearData();
            UpdateLines(0, _data.SectionInfo.FirstPosition, _data.SectionInfo.GetDisplayLength() / _scale);
        }




        /// <summary>
        /// Reads length groups of _scale candles starting at pos, builds and finalizes one element
        /// per group while tracking the overall low and high, then redraws either everything or
        /// just these columns at offset x.
        /// </summary>
        private unsafe void UpdateLines(int x, CHARTPOSITION pos, int length)
        {
            GradientChartLineElement elem = null;
            List<GradientChartLineElement.PricePointInfo> price_points = new List<GradientChartLineElement.PricePointInfo>();

            int min = int.MaxValue;
            int max = 0;

            for (int i = 0; i < length * _scale; i++)
            {
                Candle candle = _data.GetCandleAt(pos);

                // The first candle of each group starts a new element; with _scale 3, i values 0,
                // 3 and 6 start columns 0, 1 and 2, and the other candles widen the current column
                // through Update.
                if (0 == (i % _scale))
                {
                    if (null != elem)
                    {
                        // The previous column is complete, so its trail, saturation map and range
                        // contribution are settled here, which also empties price_points for the
                        // next group.
                        FinalizeLineElement(elem, price_points, ref min, ref max);
                    }

                    elem = new GradientChartLineElement(i / _scale, candle);
                    FillIndicators(elem, pos);
                    // Added before finalization so that UpdateTrailSource finds it at
                    // _elements[Index].
                    _elements.Add(elem);
                }
                else
                {
                    elem.Update(candle);
                }

                UpdatePricePointInfo(price_points, candle);

                _data.SectionInfo.MoveNext(ref pos);
            }

            // The last column has no later group start to trigger finalization, so it is finalized
            // here.
            if (null != elem)
            {
                FinalizeLineElement(elem, price_points, ref min, ref max);
            }


            /// バーのデータが更新されていないかを調べる
            /// 再描画するならば描画のオフセットをゼロに戻す
            bool update_label = false;
            // If no column was valid, min stays int.MaxValue and max stays 0, which still counts
            // as a change against the previous range.
            if (_minValue != min || _maxValue != max)
            {
                _minValue = min;
                _maxValue = max;
                BuildTranslator();
                update_label = true;
                ClearBitmap();
                x = 0;
            }
            else
            {
                if (_averageSatuation)
                {
                    // Drawing starts one column left of the requested offset, but never below
                    // zero.
                    x = Math.Max(0, x - 1);
                }
            }


            SortedDictionary<int, string> labels = new SortedDictionary<int, string>();
            int image_width = _image.Width;
            BitmapData obj = LockBits();
            // Format32bppArgb rows hold exactly one uint per pixel, so DrawLine can address a
            // pixel as row times image width plus column.
            uint* buf = (uint*)obj.Scan0.ToPointer();

            for (int i = 0; i < length; i++)
            {
                string tl = GetTimeLabel(i);
                if (null != tl)
                {
                    // Labels are keyed by bitmap column, so the sorted dictionary hands them to
                    // DrawTimeLabels from left to right.
                    labels.Add(x + i, tl);
                }

                DrawLine(buf, _elements[i], x + i, (null != tl), image_width);
            }
            // Unlocked before any Graphics call, because the labels are drawn through GDI+ on the
            // same bitmap.
            _image.UnlockBits(obj);


            // Price labels are redrawn only after a full clear; otherwise the earlier text is
            // still in the margin.
            if (update_label)
            {
                DrawPriceLabels();
            }
            if (0 < labels.Count)
            {
                DrawTimeLabels(labels);
            }
        }

        /// <summary>
        /// Adds four edge points per candle: +1 at the low and at the body bottom, and -1 at the
        /// body top and at the high. A running sum in price order is therefore 1 across a wick and
        /// 2 across the body, summed over the candles of the column.
        /// </summary>
        private void UpdatePricePointInfo(List<GradientChartLineElement.PricePointInfo> price_points, Candle c)
        {
            price_points.Add(new GradientChartLineElement.PricePointInfo(c.Low, 1));
            price_points.Add(new GradientChartLineElement.PricePointInfo(Math.Min(c.Open, c.Close), 1));
            price_points.Add(new GradientChartLineElement.PricePointInfo(Math.Max(c.Open, c.Close), -1));
            price_points.Add(new GradientChartLineElement.PricePointInfo(c.High, -1));
        }

        /// <summary>
        /// Stores each indicator's value at the position of the group's first candle; the column
        /// keeps a null array when there are no indicators.
        /// </summary>
        private void FillIndicators(GradientChartLineElement e, CHARTPOSITION pos)
        {
            if (0 == _data.Indicators.ElementCount)
            {
                return;
            }

            double[] values = new double[_data.Indicators.ElementCount];
            for (int i = 0; i < values.Length; i++)
            {
                RuntimeIndicatorElement rie = _data.Indicators.GetElementAt(i);
                values[i] = _data.GetIndicatorValue(rie, pos);
            }

            e.IndicatorValues = values;
        }

        /// <summary>
        /// Only valid columns widen the running min and max, so empty groups do not pull the range
        /// toward 0.
        /// </summary>
        private void FinalizeLineElement(GradientChartLineElement e, List<GradientChartLineElement.PricePointInfo> price_points, ref int min, ref int max)
        {
            UpdateTrailSource(e.Index);
            e.SatuationMap = CompactPricePointInfo(price_points);
            price_points.Clear();
            if (e.Valid)
            {
                min = Math.Min(min, e.MinValue);
                max = Math.Max(max, e.MaxValue);
            }
        }

        /// <summary>
        /// Sorts the edge points by price and turns them into cumulative counts. For example, one
        /// candle with low 100, open 102, close 105 and high 107 gives scores 1, 2, 1 and 0 at 100,
        /// 102, 105 and 107. With a peak of 2, the saturations are 0.75, 1.0, 0.75 and 0.5.
        /// </summary>
        private GradientChartLineElement.PricePointInfo[] CompactPricePointInfo(List<GradientChartLineElement.PricePointInfo> price_points)
        {
            price_points.Sort(delegate(GradientChartLineElement.PricePointInfo e1, GradientChartLineElement.PricePointInfo e2)
            {
                return e1.price.CompareTo(e2.price);
            });

            List<GradientChartLineElement.PricePointInfo> occurrences = new List<GradientChartLineElement.PricePointInfo>();

            int mxscore = 0;

            if (_chartMode == ChartModeT.Daily || _chartMode == ChartModeT.Hourly)
            {
                int accum = 0;
                GradientChartLineElement.PricePointInfo current = null;
                foreach (GradientChartLineElement.PricePointInfo oe in price_points)
                {
                    accum += oe.score;
                    mxscore = Math.Max(mxscore, accum);

                    // Equal prices collapse into one entry that holds the running sum after the
                    // last of them.
                    if (null != current && current.price == oe.price)
                    {
                        current.score = accum;
                    }
                    else
                    {
                        current = new GradientChartLineElement.PricePointInfo(oe.price, accum);
                        occurrences.Add(current);
                    }
                }

                foreach (GradientChartLineElement.PricePointInfo oe in occurrences)
                {
                    // Saturation runs from 0.5 at score 0 to 1.0 at the peak score; when no score
                    // is positive, every entry gets 1.0.
                    oe.satuation = (0 == mxscore) ? 1.0f : ProportionalFloat(0.5f, 1.0f, (float)oe.score / (float)mxscore);
                }

                return occurrences.ToArray();
            }
            else
            {
                foreach (GradientChartLineElement.PricePointInfo oe in price_points)
                {
                    mxscore = Math.Max(mxscore, oe.score);
                }

                foreach (GradientChartLineElement.PricePointInfo oe in price_points)
                {
                    oe.satuation = (0 == mxscore) ? 1.0f : ProportionalFloat(0.5f, 1.0f, (float)oe.score / (float)mxscore);
                }

                return price_points.ToArray();
            }
        }


        /// <summary>
        /// Sets TrailSource to the mean midpoint of the latest 60 valid columns ending at index;
        /// invalid columns are skipped. Slots before column 0 are padded with this column's
        /// MinValue. For example, at index 2 with midpoints 100, 102 and 104 and MinValue 103, the
        /// result is (306 + 57 × 103) / 60 = 102.95.
        /// </summary>
        private void UpdateTrailSource(int index)
        {
            if (!_elements[index].Valid)
            {
                return;
            }

            int sum = 0;
            int count = _trailLength;
            int start = index;

            for (int i = 0; i < count; ++i)
            {
                if (start < 0)
                {
                    sum += _elements[index].MinValue;
                }
                else
                {
                    GradientChartLineElement elem = _elements[start];
                    if (elem.Valid)
                    {
                        sum += MidValue(elem);
                    }
                    else
                    {
                        // Stepping i back means an invalid column does not use up one of the 60
                        // slots.
                        i--;
                    }
                }
                start--;

            }
            _elements[index].TrailSource = (float)sum / 60.0f;
        }


        /// <summary>
        /// Returns a label only where a boundary falls between this column and the previous one,
        /// and null otherwise; column 0 never gets a label.
        /// </summary>
        private string GetTimeLabel(int index)
        {
            if (_chartMode == ChartModeT.Daily)
            {
                if (0 == index)
                {
                    return null;
                }

                BDate dt = new BDate(_elements[index].Time);
                BDate prev = new BDate(_elements[index - 1].Time);

                int mon = dt.Month;
                int prevmon = prev.Month;

                // A quarter label appears when the month changes into month 1, 4, 7 or 10; a
                // change into month 4 gives mon / 3 + 1 = 2, rendered as year followed by "/2Q".
                if (prevmon != mon && 1 == (mon % 3))
                {
                    return String.Format("{0}/{1}Q", dt.Year, mon / 3 + 1);
                }

                return null;
            }
            else if (_chartMode == ChartModeT.Hourly)
            {
                if (0 == index)
                {
                    return null;
                }

                BTime prev = new BTime(_elements[index - 1].Time);
                BTime bt = new BTime(_elements[index].Time);

                // A new day index in hourly mode produces the day-of-month number when the NY
                // market is open on that date.
                if (prev.DateIndex != bt.DateIndex)
                {
                    BDate date = _data.QuoteDateMap.DateAt(bt.DateIndex);
                    if (MarketUtil.IsMarketOpenDate(MarketCalendar.NY, date.AsInt()))
                    {
                        return date.Day.ToString();
                    }
                    else
                    {
                        // A non-trading day yields an empty, non-null label, so the dotted time
                        // line is still drawn but no text appears.
                        return "";
                    }
                }

                return null;
            }

            return null;
        }




        /// <summary>
        /// Writes a price at every grid step from the top grid price downward until the row leaves
        /// the plot height, placing the text just left of the margin and 6 pixels above its grid
        /// row.
        /// </summary>
        private void DrawPriceLabels()
        {
            /// 値段目盛りを描画
            Graphics graph = Graphics.FromImage(_image);

            float realunit = (float)_scaleUnit.ToValue();
            // Highest multiple of the unit not above _maxValue; with unit 5 and max 1017, the
            // first label is 1015.
            float val = (float)Math.Floor(_maxValue / realunit) * realunit;
            float t = (float)_valueTranslator.Translate(val);
            while (t < _height)
            {
                graph.DrawString(_data.Stock.Profile.FormatPriceD(val), _font, Brushes.White,
                    _width + ((_chartMode == ChartModeT.Daily) ? -4 : -2), t - 6);

                val -= realunit;
                t = (float)_valueTranslator.Translate(val);
            }

            graph.Dispose();
        }


        private void DrawTimeLabels(SortedDictionary<int, string> labels)
        {
            /// 時間目盛りを描画
            Graphics graph = Graphics.FromImage(_image);
            foreach (KeyValuePair<int, string> kv in labels)
            {
                int point = kv.Key;
                string text = kv.Value;

                graph.DrawString(text, _font, Brushes.White, point, _image.Height - _dateLabelHeight);
            }
            graph.Dispose();
        }




        /// <summary>
        /// Paints one pixel column from top to bottom. Rows inside the band get an HSV colour;
        /// other rows get a grid, time line or opaque black. Indicator traces are then drawn over
        /// the band.
        /// </summary>
        private unsafe void DrawLine(uint* buf, GradientChartLineElement elem, int x, bool draw_time_label, int image_width)
        {
            if (!elem.Valid)
            {
                return;
            }

            // The band spans the candle range and extends to TrailSource when the trail lies
            // outside it; ymax is the lower row and ymin the upper row, because higher prices map
            // to smaller rows.
            int ymax = (int)_valueTranslator.Translate(Math.Min(elem.MinValue, elem.TrailSource));
            int ymin = (int)_valueTranslator.Translate(Math.Max(elem.MaxValue, elem.TrailSource));

            /// 値段目盛り描画
            float realunit = (float)_scaleUnit.ToValue();
            // val is the next grid price at or below the scan; it drops by one unit each time a
            // row's price reaches it, so each grid step marks a single row.
            float val = (float)Math.Floor(_maxValue / realunit) * realunit;


            for (int i = 0; i < _height; ++i)
            {
                uint* dest = buf + i * image_width + x;
                float price = (float)_valueTranslator.Inverse(i);

                if (ymin <= i && i <= ymax)
                {
                    Color c = Brarevan.ColorUtil.FromHSV(
                        (float)_hueTranslator.Translate(i),
                        CalcSofHSV(elem, price),
                        CalcVofHSV(elem, price));
                    *dest = ColorToInt(c);
                }
                else
                {
                    /// 価格線を引く
                    if (price <= val && (0 == (x & 1)))
                    {
                        *dest = ColorToInt(_priceLineColor);
                    }
                    else if (draw_time_label && 0 == (i & 1))
                    {
                        *dest = ColorToInt(_timeLineColor);
                    }
                    else
                    {
                        *dest = 0xFF000000u;
                    }

                }

                if (price <= val)
                {
                    val -= realunit;
                }
            }

            // Each indicator is drawn as a vertical run joining the previous column's pixel to
            // this one, so a moving line stays connected across columns.
            if (0 < _data.Indicators.ElementCount)
            {
                GradientChartLineElement prev = (0 == elem.Index) ? null : _elements[elem.Index - 1];

                for (int i = 0; i < elem.IndicatorValues.Length; i++)
                {
                    double prev_value = (null == prev) ? double.NaN : prev.IndicatorValues[i];
                    double current_value = elem.IndicatorValues[i];

                    if (!double.IsNaN(current_value))
                    {
                        int cur_pix = (int)_valueTranslator.Translate(current_value);
                        int prev_pix = double.IsNaN(prev_value) ? cur_pix : (int)_valueTranslator.Translate(prev_value);
                        // A previous value that is off the plot counts as equal to the current
                        // value, so only one pixel is drawn.
                        if (prev_pix < 0 || _height <= prev_pix)
                        {
                            prev_pix = cur_pix;
                        }

                        if (0 <= cur_pix && cur_pix < _height)
                        {
                            int min, max;
                            // With prev_pix 50 and cur_pix 55, rows 51 to 55 are filled; with
                            // prev_pix 55 and cur_pix 50, rows 50 to 54 are filled; a difference
                            // of 1 or less fills only cur_pix.
                            if (prev_pix + 1 < cur_pix)
                            {
                                min = prev_pix + 1;
                                max = cur_pix;
                            }
                            else if (prev_pix - 1 > cur_pix)
                            {
                                min = cur_pix;
                                max = prev_pix - 1;
                            }
                            else
                            {
                                min = max = cur_pix;
                            }

                            for (int j = min; j <= max; j++)
                            {
                                uint* dest = buf + j * _image.Width + x;
                                *dest = ColorToInt(_data.Indicators.GetElementAt(i).BPenStyle.color);
                            }
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Brightness is 1 inside the candle range and falls to 0 outside the band. Between the
        /// trail and the range it ramps from 0.1 at the trail to 0.7 at the range edge: trail 100,
        /// MinValue 110 and price 105 give 0.4.
        /// </summary>
        private float CalcVofHSV(GradientChartLineElement elem, float price)
        {
            if (elem.MinValue <= price && price <= elem.MaxValue)
            {
                return 1.0f;
            }
            else if (elem.TrailSource < price && price < elem.MinValue)
            {
                float delta = elem.MinValue - elem.TrailSource;

                return (delta != 0.0f) ? ProportionalFloat(0.1f, 0.7f, (float)((price - elem.TrailSource) / delta)) : 1.0f;
            }
            else if (elem.MaxValue < price && price < elem.TrailSource)
            {
                float delta = elem.TrailSource - elem.MaxValue;

                return (delta != 0.0f) ? ProportionalFloat(0.1f, 0.7f, (float)((elem.TrailSource - price) / delta)) : 1.0f;
            }

            return 0.0f;
        }

        /// <summary>
        /// With averaging on, the column's own saturation counts twice, plus each neighbour whose
        /// range contains the price; target 1.0 with a previous neighbour at 0.5 gives (2 + 0.5) /
        /// 3 ≈ 0.83.
        /// </summary>
        private float CalcSofHSV(GradientChartLineElement elem, float price)
        {
            float target = CalcRawSatuation(elem, price);

            if (_averageSatuation)
            {
                bool contains_decrement = 0 <= elem.Index - 1;
                bool contains_increment = elem.Index + 1 < _elements.Count;

                int count = 2;
                float total = target * 2;

                if (contains_decrement && _elements[elem.Index - 1].ContainsPrice(price))
                {
                    count++;
                    total += CalcRawSatuation(_elements[elem.Index - 1], price);
                }

                if (contains_increment && _elements[elem.Index + 1].ContainsPrice(price))
                {
                    count++;
                    total += CalcRawSatuation(_elements[elem.Index + 1], price);
                }

                return total / count;
            }
            else
            {
                return target;
            }
        }

        /// <summary>
        /// Daily mode takes the saturation of the first map entry at or above floor(price). Other
        /// modes interpolate between the entries found for floor(price) and ceil(price). Prices
        /// outside the column's range give 1.
        /// </summary>
        private float CalcRawSatuation(GradientChartLineElement elem, float price)
        {
            if (elem.MinValue <= price && price <= elem.MaxValue)
            {
                double floor_price = Math.Floor(price);
                GradientChartLineElement.PricePointInfo floor_ppi = elem.FindPointInfo((int)floor_price);

                if (_chartMode == ChartModeT.Daily)
                {
                    if (null != floor_ppi)
                    {
                        return floor_ppi.satuation;
                    }
                    else
                    {
                        return 1.0f;
                    }
                }
                else
                {
                    double ceil_price = Math.Ceiling(price);
                    GradientChartLineElement.PricePointInfo ceil_ppi = elem.FindPointInfo((int)ceil_price);

                    if (null == floor_ppi || ceil_ppi == floor_ppi)
                    {
                        return (float)ceil_ppi.satuation;
                    }
                    else if (null == ceil_ppi)
                    {
                        return (float)floor_ppi.satuation;
                    }
                    else
                    {
                        return ProportionalFloat((float)floor_ppi.satuation, (float)ceil_ppi.satuation, (float)((price - floor_ppi.price) / (ceil_ppi.price - floor_ppi.price)));
                    }
                }
            }

            return 1.0f;
        }

        private void ClearData()
        {
            _elements.Clear();
        }


        /// <summary>
        /// Fills the whole bitmap, including both label margins, with black, so the old labels
        /// disappear too.
        /// </summary>
        private void ClearBitmap()
        {
            Graphics graph = Graphics.FromImage(_image);
            graph.FillRectangle(Brushes.Black, new Rectangle(0, 0, _image.Width, _image.Height));
            graph.Dispose();
        }

        /// <summary>
        /// Builds the price-to-row and row-to-hue maps from the stored range. The span is padded
        /// symmetrically to at least the larger of 3% of the midpoint and 10. For example, min 1000
        /// and max 1004 give mid 1002 and a minimum span of 30.06, so the bounds become 986.97 and
        /// 1017.03. The lower bound is never allowed below 0.
        /// </summary>
        private void BuildTranslator()
        {
            int mid = (_maxValue + _minValue) / 2;
            double vmax = Math.Max(mid, _maxValue);
            double vmin = Math.Min(mid, _minValue);
            double lb = Math.Max(mid * 0.03, 10);

            if (lb > (vmax - vmin))
            {
                double d = (lb - (vmax - vmin)) * 0.5;
                vmax += d;
                vmin = Math.Max(0, vmin - d);
            }

            // The grid step is derived from the price span divided by the number of 20-pixel bands
            // that fit in the height.
            _scaleUnit = GraphScaleUnit.FromFloor((vmax - vmin) / (_height / _priceScaleHeight));
            // vmin maps to the bottom row (_height) and vmax to the top row 0.
            _valueTranslator = LinearTranslator.Solve(vmin, _height, vmax, 0);

            // Hue is linear in rows, anchored at -1 on the midpoint's row. The hue reaches -2 at
            // mid − span when the lower side is longer, or 0 at mid + span otherwise. The span is
            // at least 2% of mid.
            if ((vmax - mid) < (mid - vmin))
            {
                double span = Math.Max(mid - vmin, mid * 0.02);
                _hueTranslator = LinearTranslator.Solve(_valueTranslator.Translate(mid - span), -2, _valueTranslator.Translate(mid), -1);
            }
            else
            {
                double span = Math.Max(vmax - mid, mid * 0.02);
                _hueTranslator = LinearTranslator.Solve(_valueTranslator.Translate(mid + span), 0, _valueTranslator.Translate(mid), -1);
            }

        }


        private float GetSatuation(int rank, int count)
        {
            if (count / 2 > rank)
            {
                return 1.0f;
            }

            return ProportionalFloat(1.0f, 0.1f, (float)Math.Max(0, ((float)((rank - count) << 1) / (float)(count)) + 1));
        }



        private void AddPricePointScore(List<GradientChartLineElement.PricePointInfo> price_points, int price, int volume)
        {
            for (int i = 0; i < price_points.Count; i++)
            {
                GradientChartLineElement.PricePointInfo ppi = price_points[i];
                if (ppi.price == price)
                {
                    ppi.score += volume;
                    return;
                }
            }
            price_points.Add(new GradientChartLineElement.PricePointInfo(price, volume));
        }

        /// <summary>
        /// Integer division truncates, so the midpoint of 101 and 104 is 102.
        /// </summary>
        private int MidValue(GradientChartLineElement e)
        {
            return (e.MaxValue + e.MinValue) / 2;
        }


        /// <summary>
        /// Locks the full bitmap, label margins included, for direct pixel writes; the caller must
        /// call UnlockBits.
        /// </summary>
        private BitmapData LockBits()
        {
            Rectangle rect = new Rectangle(0, 0, _image.Width, _image.Height);
            return _image.LockBits(rect, ImageLockMode.ReadWrite, _image.PixelFormat);
        }

        /// <summary>
        /// Linear interpolation from t at v = 0 to s at v = 1, with both endpoints returned
        /// exactly; v = 0.5 between 0.1 and 0.7 gives 0.4.
        /// </summary>
        private static float ProportionalFloat(float t, float s, float v)
        {
            if (0 == v) return t;
            if (1 == v) return s;

            return t * (1 - v) + s * v;
        }

        /// <summary>
        /// Packs the colour as a 32-bit ARGB value with alpha forced to 255, matching the bitmap's
        /// 32bpp ARGB pixel layout.
        /// </summary>
        private static uint ColorToInt(Color c)
        {
            uint r = c.R;
            uint g = c.G;
            uint b = c.B;

            return 0xFF000000u | (r << 16) | (g << 8) | b;
        }
    }
}
