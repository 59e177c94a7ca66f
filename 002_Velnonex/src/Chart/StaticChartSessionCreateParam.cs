/*
 * Adds nothing to ChartSessionCreateParamBase; its constructor passes schema and stock straight to
 * the base constructor.
 */
using Velnonex.Data;

namespace Velnonex.Chart
{
    public class StaticChartSessionCreateParam : ChartSessionCreateParamBase
    {
        public StaticChartSessionCreateParam(
            ChartSchema schema,
            Stock stock)
            : base(schema, stock)
        {
        }
    }
}
