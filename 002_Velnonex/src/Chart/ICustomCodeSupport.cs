/*
 * Hooks for custom code. An indicator element is initialized with its chart document, runtime
 * element and BV arguments, and is then evaluated per EvalContext. A sticky provider turns its
 * configuration into a string and back, checks for leaves at a data index, builds title
 * identifiers, and fetches body text with an AsyncOpResult.
 */
using System.Windows.Forms;
using Velnonex.Values;

namespace Velnonex.Chart {
    public interface ICustomCodeIndicatorElement {
        void Initialize(ChartDocumentBase doc, RuntimeIndicatorElement element, BV[] args);
        BV EvalValue(EvalContext ctx);
        IndicatorEditor.IndicatorEditorStyle IndicatorEditorStyle { get; }
    }

    public interface ICustomCodeSticky {
        StickyTextStyle TextStyle { get; }
        string SerializeConfiguration(ICustomCodeStickyConfiguration config);
        ICustomCodeStickyConfiguration DeserializeConfiguration(string format);
        bool CheckStickyLeafExists(ChartDocumentBase chart, int data_index);
        void FormatStickyLeavesTitle(ChartDocumentBase chart, int data_index, ICustomCodeStickyConfiguration config, out IRuntimeStickyLeafContentIdentifier[] identifiers);
        Velnonex.Data.AsyncOpResult TryGetBodyText(ChartDocumentBase chart, int data_index, IRuntimeStickyLeafContentIdentifier identifier, out string bodyText);
    }
}
