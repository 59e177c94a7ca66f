/*
 * Renders chart data into a bitmap for tests by building a gradient chart image at the given scale
 * with saturation averaging enabled, then redrawing it in full.
 */
using System.Drawing;

using Velnonex.GradientChart;
using Velnonex.QuoteSchemaV2;
using Velnonex.Values;
using Velnonex.Chart;

namespace Velnonex.TestData
{
    public static class GradientChartTestUtil
    {
        public static Bitmap DataToBitmap(IChartDataSourceBase data, TimeAndSales ts, int scale)
        {
            GradientChartImage gci = new GradientChartImage(
                                        data,
                                        scale,
                                        Quote.QuoteUnit.per10K,
                                        data.SectionInfo.GetDisplayLength() / scale,
                                        130);
            gci.AverageSatuation = true;
            // Runs after AverageSatuation is set so that the drawn bitmap reflects that setting.
            gci.UpdateAll();

            return gci.Bitmap;
        }
    }
}
