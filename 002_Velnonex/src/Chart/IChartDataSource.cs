/*
 * Defines the interfaces a chart reads its data through. IChartDataSourceBase maps a CHARTPOSITION
 * to candles, dates or times and indicator values. IChartDataSource adds the schema, oscillators,
 * time labels and the candle extras and sticky leaves at a position. ICustomCandlePaint receives a
 * data source through SetChartDataSource and draws one candle at x position lx, returning a bool.
 * INewsSettingsMenu runs a settings dialog for a sticky configuration.
 */
using System;

using Velnonex.Values;
using Velnonex.Data;

using System.Drawing;
using System.Windows.Forms;

using Poderosa.Util;

namespace Velnonex.Chart {
    /// <summary>
    /// ChartDataSourceをコントロールする最上位のレベル
    /// </summary>
    public interface IChartDataSource : IChartDataSourceBase {
        ChartSchema SourceSchema { get; }
        int GetNextDateOrTimeAt(CHARTPOSITION position);
        RuntimeOscillatorGroupSet OscillatorGroupSet { get; }
        /// <summary>
        /// Returns whether a time delimiter belongs at data index index; when it does, its label
        /// text comes back in str.
        /// </summary>
        bool IsTimeDelimiterRequired(int index, out string str);
        string GetTimeLabel(int raw_time);

        CandleExtraChart GetCandleExtraChart(CHARTPOSITION pos);

        RuntimeStickyLeafList GetRuntimeStickyLeafList(CHARTPOSITION pos);
    }
    /// <summary>
    /// カスタムコードサポートID関係のデータソース
    /// </summary>
    public interface IChartDataSourceBase {
        Stock Stock { get; }
        int LastClosePrice { get; }
        ChartSectionInfo SectionInfo { get; }
        QuoteDateMap QuoteDateMap { get; }

        Candle GetCandleAt(CHARTPOSITION position);
        int GetDateOrTimeAt(CHARTPOSITION position);
        bool GetChartPositionAt(int raw_time, out CHARTPOSITION result); //true ならresultは計算された値、falseなら出力されたresultは左右を指す
        RuntimeIndicatorSet Indicators { get; }
        double GetIndicatorValue(RuntimeIndicatorElement ind, CHARTPOSITION position);
        ICustomCandlePaint CustomCandlePaint { get; }
    }

    public interface ICustomCandlePaint : IDisposable {
        void ReloadPreference();
        void SetChartDataSource(IChartDataSource ds);
        bool Draw(Graphics g, int lx, ChartDrawing chartDrawing, Candle values);
    }

    public interface INewsSettingsMenu {
        /// <summary>
        /// The new configuration comes back through result, and the DialogResult tells the caller
        /// whether to use it.
        /// </summary>
        DialogResult ShowSettingsDialog(ICustomCodeStickyConfiguration current, out ICustomCodeStickyConfiguration result);
    }
}
