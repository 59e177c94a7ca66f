/*
 * FreeLine holds two pivots, each a raw date or time plus a price. It maps them to screen points
 * through the data source and ChartDrawing, draws them extended to the chart edges, and
 * round-trips them as four comma-separated fields. FreeLineSet owns the saved lines, a line being
 * drawn and the line under the mouse. Its mouse handlers must run in order: StartDrawingNewLine,
 * then OnMouseMoveNewLine, then EndDrawingNewLine. Serialize and FillByString join lines with ';'.
 * FreeLineDraggingInfo remembers a line's data indices and prices when a drag starts and shifts
 * both pivots by whole candles and a price offset.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;

using Velnonex.Environment;
using Velnonex.Values;
using Velnonex.Forms;

namespace Velnonex.Chart
{
	#region FreeLine などの情報クラス
	/// <summary>
	/// チャート上に描かれるフリーラインに相当する情報クラス。
	/// </summary>
	public class FreeLine
	{
		/// <summary>
		/// For daily, weekly and monthly quotes, datetime is the value read straight from text. For
		/// other quotes it is the value ParseDateTime builds, with the date index above bit 20 and
		/// the time below it.
		/// </summary>
		public struct Pivot
		{
			public int datetime;
			public double price;
			public Pivot(int datetime_, double price_) { datetime = datetime_; price = price_; }
		}

		public enum LineDrawMode { Normal, Hover }

		private Pivot _start;
		private Pivot _end;
		private FreeLineCategory _category;
		private bool _valid;

		public FreeLine(Pivot start)
		{
			_start = start;
			_end = start;
			_category = FreeLineCategory.Normal;
			_valid = true;
		}
		public void SetEndPoint(Pivot p) { _end = p; }
		public void Reset(Pivot start, Pivot end) { _start = start; _end = end; _valid = true; }
		/// <summary>
		/// Same time and prices within 2 of each other. FreeLineSet.Draw uses this to hide a line
		/// being drawn until it has visible length.
		/// </summary>
		public bool IsCollapsed { get { return _start.datetime == _end.datetime && Math.Abs(_start.price - _end.price) <= 2; } }
		/// <summary>
		/// Sum of four hash codes, so a line and its reverse give equal codes. FillByString treats
		/// them as duplicates.
		/// </summary>
		public int GetLineHashCode() { return _start.datetime.GetHashCode() + _start.price.GetHashCode() + _end.datetime.GetHashCode() + _end.price.GetHashCode(); }

		public Pivot Start { get { return _start; } }
		public Pivot End { get { return _end; } }
		public FreeLineCategory Category { get { return _category; } set { _category = value; } }
		public bool Valid { get { return _valid; } set { _valid = value; } }

		public FreeLine Clone()
		{
			FreeLine line = new FreeLine(_start);
			line.SetEndPoint(_end);
			line.Category = _category;
			line.Valid = _valid;
			return line;
		}

		/// <summary>
		/// Field order is start time, start price, end time, end price, matching Parse. Prices are
		/// written rounded to whole numbers ("F0").
		/// </summary>
		public void AppendTo(StringBuilder bld, Quote sourceQuote)
		{
			bld.Append(FormatDateTime(_start.datetime, sourceQuote)).Append(',');
			bld.Append(_start.price.ToString("F0")).Append(',');
			bld.Append(FormatDateTime(_end.datetime, sourceQuote)).Append(',');
			bld.Append(_end.price.ToString("F0"));
		}

		/// <summary>
		/// Intraday raw values become the DateMap date as an int, '-' and the HHMM time.
		/// ParseDateTime reads the date from the first 8 characters and the time from 5 characters
		/// starting at offset 9.
		/// </summary>
		private string FormatDateTime(int rawValue, Quote sourceQuote)
		{
			Quote.QuoteUnit unit = sourceQuote.Unit;
			if (unit == Quote.QuoteUnit.Daily || unit == Quote.QuoteUnit.Weekly || unit == Quote.QuoteUnit.Monthly) {
				return rawValue.ToString();
			}

			BTime time = new BTime(rawValue);
			BDate date = sourceQuote.DateMap.DateAt(time.DateIndex);
			return string.Format("{0}-{1}", date.AsInt(), BTime.FormatHHMM(time));
		}

		/// <summary>
		/// Throws FormatException unless there are exactly four fields; double.Parse can also
		/// throw. Returns null when either pivot lies before the first candle or after the last
		/// candle of sourceQuote.
		/// </summary>
		public static FreeLine Parse(string value, Quote sourceQuote)
		{
			string[] tokens = value.Split(',');
			if (tokens.Length != 4) throw new FormatException("FreeLine parse error " + value);

			FreeLine.Pivot start; start.datetime = ParseDateTime(tokens[0], sourceQuote);
			start.price = double.Parse(tokens[1]);
			FreeLine.Pivot end; end.datetime = ParseDateTime(tokens[2], sourceQuote);
			end.price = double.Parse(tokens[3]);

			int minimumTime = sourceQuote.CandleAt(0).RawTime;
			int maximumTime = sourceQuote.LastCandle.RawTime;
			if (start.datetime < minimumTime || end.datetime < minimumTime) { return null; }
			if (start.datetime > maximumTime || end.datetime > maximumTime) { return null; }

			FreeLine line = new FreeLine(start);
			line.SetEndPoint(end);
			return line;
		}

		private static int ParseDateTime(string value, Quote sourceQuote)
		{
			Quote.QuoteUnit unit = sourceQuote.Unit;
			if (unit == Quote.QuoteUnit.Daily || unit == Quote.QuoteUnit.Weekly || unit == Quote.QuoteUnit.Monthly) {
				int rawValue = 0;
				// On a parse failure rawValue stays 0, which the range check in Parse then
				// compares against the first candle.
				int.TryParse(value, out rawValue);
				return rawValue;
			}

			int d = 0;
			// Substring needs at least 14 characters here, or it throws.
			int.TryParse(value.Substring(0, 8), out d);
			string t = value.Substring(9, 5);
			int index = sourceQuote.DateMap.FindDate(d);
			// An unknown date yields 0. Parse rejects this whenever the first candle's raw time is
			// above 0.
			if (index == -1) {
				return 0;
			}
			BTime bt = BTime.Parse(t);
			// Example: date index 3 gives 3 × 1048576 plus the time value.
			return (index << 20) + bt.AsInt();
		}

		public bool StartAsDisplayPoint(IChartDataSource data, ChartDrawing drawing, out Point result)
		{
			Pivot p = _start;
			return PivotToDisplayPoint(p, data, drawing, out result);
		}

		public bool EndAsDisplayPoint(IChartDataSource data, ChartDrawing drawing, out Point result)
		{
			Pivot p = _end;
			return PivotToDisplayPoint(p, data, drawing, out result);
		}

		/// <summary>
		/// The rightmost displayed candle sits half a pitch left of MainLocation.Right, and each
		/// display index before it moves one pitch further left. Example: Right 800, pitch 8,
		/// display index 100, pivot index 95 gives x = 800 − 4 − 5×8 = 756. Returns false with
		/// (0,0) when the time has no position or is off screen.
		/// </summary>
		private static bool PivotToDisplayPoint(FreeLine.Pivot p, IChartDataSource data, ChartDrawing drawing, out Point result)
		{
			CHARTPOSITION position;
			if (data.GetChartPositionAt(p.datetime, out position)) {
				int dispIndex = position.ToDisplayIndex();
				if (dispIndex != -1) {
					int x = drawing.MainLocation.Right - (drawing.ChartDrawingSettings.candlePitch / 2) -
						(drawing.DisplayPosition.ToDisplayIndex() - dispIndex) * drawing.ChartDrawingSettings.candlePitch;
					int y = (int)drawing.ChartScaleInfo.PriceTranslator.Translate(p.price);
					result = new Point(x, y);
					return true;
				}
			}

			result = new Point(0, 0);
			return false;
		}

		/// <summary>
		/// Line through both screen points as an x→y translator. Returns null if either pivot is
		/// off screen. OnMouseMoveFocusedLine uses it for hit testing.
		/// </summary>
		public LinearTranslator CreateScaleTranslator(IChartDataSource data, ChartDrawing drawing)
		{
			Point start, end;
			if (!StartAsDisplayPoint(data, drawing, out start)) return null;
			if (!EndAsDisplayPoint(data, drawing, out end)) return null;
			return LinearTranslator.Solve(start.X, start.Y, end.X, end.Y);
		}

		public void Draw(Graphics g, Rectangle clip, IChartDataSource data, ChartDrawing drawing, LineDrawMode mode)
		{
			Point start, end;
			if (!_valid) return;
			if (!StartAsDisplayPoint(data, drawing, out start)) return;
			if (!EndAsDisplayPoint(data, drawing, out end)) return;

			ChartDrawingSettings s = drawing.ChartDrawingSettings;
			Color lineCol = (_category == FreeLineCategory.AlertCrossing) ? s.alertCrossingFreeLineColor.col : s.freeLineColor.col;
			Color hoverCol = (_category == FreeLineCategory.AlertCrossing) ? s.alertCrossingHoveredFreeLineColor.col : s.hoveredFreeLineColor.col;

			Point lineStart, lineEnd;
			// Rectangle is a struct, so only this copy is narrowed to the main chart area; the
			// extensions stop at its edges.
			clip.Intersect(drawing.MainLocation.Value);
			GetCrossEdge(clip, start, end, out lineStart, out lineEnd);

			bool startInClip = clip.Contains(start);
			bool endInClip = clip.Contains(end);
			// Skip when both pivots map to one point, or neither crossing point lies in the clip.
			if (start == end || (!clip.Contains(lineStart) && !clip.Contains(lineEnd))) {
				// 何も描かない（描画する線が無い）場合
				return;
			}

			// パターンは 3 通り：全部描く、実線で中心間を描く、上端と下端のみ
			if (mode == LineDrawMode.Hover) {
				// Hover draws the whole extended line in 2-pixel hover colour, whatever the
				// pivots' visibility.
				using (Pen p = new Pen(hoverCol, 2.0f)) {
					g.DrawLine(p, lineStart, lineEnd);
				}
			} else if (!startInClip && !endInClip) {
				// 上下端のみ
				using (Pen p = new Pen(hoverCol, 2.0f)) {
					// Neither pivot is inside the clip, so only the crossing stretch is drawn,
					// dotted in hover colour.
					p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
					g.DrawLine(p, lineStart, lineEnd);
				}
			} else {
				Pen p;
				// Both pivots are visible: a solid segment between them, with dotted extensions
				// beyond each end to the clip edge.
				if (startInClip && endInClip) {
					p = new Pen(lineCol);
					g.DrawLine(p, start, end);
					p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
					g.DrawLine(p, lineStart, start);
					g.DrawLine(p, end, lineEnd);
				} else {
					p = new Pen(lineCol);
					// One pivot is visible: solid from it through the hidden pivot's side to the
					// edge, dotted behind it to the other edge.
					if (startInClip) {
						g.DrawLine(p, start, lineEnd);
					} else {
						g.DrawLine(p, end, lineStart);
					}
					p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
					if (startInClip) {
						g.DrawLine(p, start, lineStart);
					} else {
						g.DrawLine(p, end, lineEnd);
					}
				}
				// This branch creates its pen without using, so it is disposed here.
				p.Dispose();
			}
		}

		/// <summary>
		/// Orders points by X ascending when constructed with true, descending with false.
		/// </summary>
		private class PointComparer : IComparer<Point>
		{
			private int _sign;
			public PointComparer(bool s) { _sign = s ? 1 : -1; }
			public int Compare(Point a, Point b) { return _sign * (a.X - b.X); }
		}

		/// <summary>
		/// edge1 lies on p1's side and edge2 on p2's side. Vertical and horizontal lines are
		/// handled first because the general case solves y from x. Otherwise the line's crossings
		/// with x=Left, x=Right−1, y=Top and y=Bottom−1 are sorted along the p1→p2 direction, and
		/// the middle two lie on the rectangle. Example: rect 0..100, line y=x+50, ascending X:
		/// (−50,0), (0,50), (49,99), (99,149); the result is (0,50) and (49,99).
		/// </summary>
		private static void GetCrossEdge(Rectangle rect, Point p1, Point p2, out Point edge1, out Point edge2)
		{
			if (p1.X == p2.X) {
				edge1 = new Point(p1.X, p1.Y < p2.Y ? rect.Top : rect.Bottom - 1);
				edge2 = new Point(p1.X, p1.Y < p2.Y ? rect.Bottom - 1 : rect.Top);
				return;
			}
			if (p1.Y == p2.Y) {
				edge1 = new Point(p1.X < p2.X ? rect.Left : rect.Right - 1, p1.Y);
				edge2 = new Point(p1.X < p2.X ? rect.Right - 1 : rect.Left, p1.Y);
				return;
			}
			AbstractValueTranslator tr = LinearTranslator.Solve(p1.X, p1.Y, p2.X, p2.Y);
			List<Point> edges = new List<Point>();

			edges.Add(new Point(rect.Left, (int)tr.Translate(rect.Left)));
			edges.Add(new Point(rect.Right - 1, (int)tr.Translate(rect.Right - 1)));
			edges.Add(new Point((int)tr.Inverse(rect.Top), rect.Top));
			edges.Add(new Point((int)tr.Inverse(rect.Bottom - 1), rect.Bottom - 1));
			edges.Sort(new PointComparer(p1.X < p2.X));
			edge1 = edges[1];
			edge2 = edges[2];
		}
	}

	public class FreeLineSet : IEnumerable<FreeLine>
	{
		/// <summary>
		/// Saved lines only. _newDrawing joins them in EndDrawingNewLine, and _focusedLine is
		/// always one of them or null.
		/// </summary>
		List<FreeLine> _lines;
		FreeLine _newDrawing;
		FreeLine _focusedLine;

		public FreeLineSet()
		{
			_lines = new List<FreeLine>();
		}

		public bool IsDrawingNewLine { get { return (_newDrawing != null); } }
		public FreeLine FocusedLine { get { return _focusedLine; } }

		public void Clear()
		{
			_lines.Clear();
			_newDrawing = null;
			_focusedLine = null;
		}

		public void AddFreeLine(FreeLine line)
		{
			_lines.Add(line);
		}

		/// <summary>
		/// Returns null and removes nothing when no line is focused.
		/// </summary>
		public FreeLine RemoveFocusedLine()
		{
			_lines.Remove(_focusedLine);
			FreeLine target = _focusedLine;
			_focusedLine = null;
			return target;
		}

		/// <summary>
		/// The focused line is drawn in hover mode. The line being drawn is painted last, once it
		/// is not collapsed.
		/// </summary>
		public void Draw(Graphics g, Rectangle clip, IChartDataSource data, ChartDrawing drawing)
		{
			foreach (FreeLine line in _lines) {
				line.Draw(g, clip, data, drawing, (line == _focusedLine) ? FreeLine.LineDrawMode.Hover : FreeLine.LineDrawMode.Normal);
			}
			if (_newDrawing != null && !_newDrawing.IsCollapsed) {
				_newDrawing.Draw(g, clip, data, drawing, FreeLine.LineDrawMode.Normal);
			}
		}

		#region IEnumerable<FreeLine> メンバ

		public IEnumerator<FreeLine> GetEnumerator()
		{
			return _lines.GetEnumerator();
		}

		#endregion

		#region IEnumerable メンバ

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return _lines.GetEnumerator();
		}

		#endregion

		public void StartDrawingNewLine(IChartDataSource data, ChartDrawing drawing, Point mousePos)
		{
			FreeLine.Pivot point;
			// A click that maps to no candle leaves _newDrawing null, so no drawing starts.
			if (GetPivot(data, drawing, mousePos, out point)) {
				_newDrawing = new FreeLine(point);
			}
		}

		public FreeLine EndDrawingNewLine(IChartDataSource data, ChartDrawing drawing, Point mousePos)
		{
			FreeLine.Pivot point;
			FreeLine ret = null;
			// Expects _newDrawing set. An end at the same time as the start discards the line;
			// either way _newDrawing is cleared.
			if (GetPivot(data, drawing, mousePos, out point) && _newDrawing.Start.datetime != point.datetime) {
				_newDrawing.SetEndPoint(point);
				_lines.Add(_newDrawing);
				ret = _newDrawing;
			}
			_newDrawing = null;
			return ret;
		}

		/// <summary>
		/// Expects _newDrawing set. Always returns true; the end is kept when the mouse maps to no
		/// candle.
		/// </summary>
		public bool OnMouseMoveNewLine(IChartDataSource data, ChartDrawing drawing, Point mousePos)
		{
			FreeLine.Pivot point;
			if (GetPivot(data, drawing, mousePos, out point)) {
				_newDrawing.SetEndPoint(point);
			}
			return true;
		}

		/// <summary>
		/// Focuses the first line whose infinite screen line passes within 2 pixels vertically of
		/// the mouse, so points past its ends also hit. Returns false only when nothing was focused
		/// before or after.
		/// </summary>
		public bool OnMouseMoveFocusedLine(IChartDataSource data, ChartDrawing drawing, Point mousePos)
		{
			bool ret = (_focusedLine != null);
			_focusedLine = null;
			foreach (FreeLine line in _lines) {
				LinearTranslator t = line.CreateScaleTranslator(data, drawing);
				if (t != null) {
					if (Math.Abs(t.Translate(mousePos.X) - mousePos.Y) <= 2.0) {
						_focusedLine = line;
						return true;
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Inverse of PivotToDisplayPoint, using integer division by the pitch. Example: Right 800,
		/// mouse x 756, pitch 8 gives 44/8 = 5 candles back from display index 100, so index 95.
		/// The price comes from the inverse of the price translator.
		/// </summary>
		private bool GetPivot(IChartDataSource data, ChartDrawing drawing, Point mousePos, out FreeLine.Pivot result)
		{
			result = new FreeLine.Pivot();
			CHARTPOSITION pos;
			CHARTPOSITION boundPos = drawing.DisplayPosition;
			if (boundPos.IsEmpty) return false;
			pos = data.SectionInfo.GetChartPosition(drawing.DisplayPosition.ToDisplayIndex() - (drawing.MainLocation.Right - mousePos.X) / drawing.ChartDrawingSettings.candlePitch);
			if (pos.IsEmpty) return false;
			result.datetime = data.GetDateOrTimeAt(pos);
			result.price = drawing.ChartScaleInfo.PriceTranslator.Inverse(mousePos.Y);
			return true;
		}

		/// <summary>
		/// Lines marked invalid by a failed drag are left out of the output.
		/// </summary>
		public string Serialize(Quote sourceQuote)
		{
			StringBuilder bld = new StringBuilder();
			foreach (FreeLine line in _lines) {
				if (line.Valid) {
					if (bld.Length > 0) bld.Append(";");
					line.AppendTo(bld, sourceQuote);
				}
			}

			return bld.ToString();
		}

		/// <summary>
		/// Replaces all lines. Tokens outside the quote's range are dropped, and an empty value
		/// gives one empty token, which Parse rejects with FormatException.
		/// </summary>
		public void FillByString(string value, Quote sourceQuote)
		{
			Clear();
			List<int> hashCodes = new List<int>();	// 同じ line 同士が重複しないように
			foreach (string token in value.Split(';')) {
				FreeLine line = FreeLine.Parse(token, sourceQuote);
				if (line != null) {
					int code = line.GetLineHashCode();
					if (!hashCodes.Contains(code)) {
						_lines.Add(line);
						hashCodes.Add(code);
					}
				}
			}
		}
	}

	public class FreeLineDraggingInfo
	{
		private int _startDataIndex;
		private double _startPrice;
		private int _endDataIndex;
		private double _endPrice;
		private int _dragStartX;
		private int _dragStartY;
		private FreeLine _line;

		/// <summary>
		/// The bool results of GetChartPositionAt are not checked; only data indices are kept.
		/// </summary>
		public void StartDrag(FreeLine line, IChartDataSource data, Point pt)
		{
			CHARTPOSITION pos2, pos1;
			data.GetChartPositionAt(line.Start.datetime, out pos1);
			data.GetChartPositionAt(line.End.datetime, out pos2);
			_startDataIndex = pos1.ToDataIndex();
			_endDataIndex = pos2.ToDataIndex();
			_startPrice = line.Start.price;
			_endPrice = line.End.price;
			_dragStartX = pt.X;
			_dragStartY = pt.Y;
			_line = line;
		}

		public bool IsDragging { get { return (_line != null); } }

		public FreeLine TargetLine { get { return _line; } }

		public double GetDistance(int x, int y)
		{
			return Math.Sqrt((_dragStartX - x) * (_dragStartX - x) + (_dragStartY - y) * (_dragStartY - y));
		}

		/// <summary>
		/// Shifts are always applied to the pivots stored at StartDrag, so repeated calls do not
		/// accumulate. x uses truncating division: pitch 8 and +20 pixels moves 2 candles. If
		/// either shifted index has no position the line becomes invalid; a later successful call
		/// makes it valid again through Reset.
		/// </summary>
		public FreeLine ProcessDrag(int x, int y, ChartDrawing dr)
		{
			int xdelta = (x - _dragStartX) / dr.ChartDrawingSettings.candlePitch;
			double ydelta = dr.ChartScaleInfo.PriceTranslator.Inverse(y) - dr.ChartScaleInfo.PriceTranslator.Inverse(_dragStartY);
			IChartDataSource ds = dr.ChartDataSource;
			CHARTPOSITION p0 = ds.SectionInfo.GetChartPositionByData(_startDataIndex + xdelta);
			CHARTPOSITION p1 = ds.SectionInfo.GetChartPositionByData(_endDataIndex + xdelta);
			if (p0.IsEmpty | p1.IsEmpty) {
				_line.Valid = false;
				return null;
			}
			_line.Reset(new FreeLine.Pivot(ds.GetDateOrTimeAt(p0), _startPrice + ydelta),
			            new FreeLine.Pivot(ds.GetDateOrTimeAt(p1), _endPrice + ydelta));
			return _line;
		}

		/// <summary>
		/// Clearing _line makes IsDragging false.
		/// </summary>
		public void EndDrag()
		{
			_line = null;
		}
	}
	#endregion
}
