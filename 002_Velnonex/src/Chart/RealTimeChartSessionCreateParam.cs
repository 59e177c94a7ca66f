/*
 * Adds no members of its own; the constructor hands the schema and stock straight to
 * ChartSessionCreateParamBase.
 */
namespace Velnonex.Chart
{
    public class RealTimeChartSessionCreateParam : ChartSessionCreateParamBase
    {
        public RealTimeChartSessionCreateParam(ChartSchema schema, Data.Stock stock)
            : base(schema, stock)
        {
        }
    }
}
