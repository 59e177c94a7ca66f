/*
 * A special indicator painter collects runtime elements through AddElement and reports whether an
 * element belongs to it. Draw receives both positions by ref, so it can move the caller's
 * positions.
 */
using System;

using System.Drawing;

using Velnonex.Data;
using Velnonex.Values;

namespace Velnonex.Chart {

	public interface ISpecialIndicatorPaint : IDisposable  {
        string Name { get; }

        void AddElement(RuntimeIndicatorElement element, IndicatorDefinition.Element source);
        bool IsAssociated(RuntimeIndicatorElement element);
        void CheckComplete();
        void Draw(IChartDataSource data, ChartDrawing chart, Graphics g, ref CHARTPOSITION position, ref CHARTPOSITION left, int x1);
    }
}
