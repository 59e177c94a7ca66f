/*
 * Data a runtime sticky leaf shows: a document status plus title and body text.
 */
using Velnonex.Data;
using Velnonex.Environment;

namespace Velnonex.Chart {
    /// <summary>
    /// RuntimeStickyLeafで使われる情報
    /// </summary>
    public interface IRuntimeStickyLeafContentIdentifier {
        VelnonexDocumentStatus Status { get; }
        string TitleText { get; }
        string BodyText { get; }
    }
}
