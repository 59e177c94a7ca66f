/*
 * Contracts for bookmark entries, which expose a formatted name, an adaptable value and a key, and
 * for listeners asked to refresh a bookmark folder.
 */
using Poderosa;

namespace Velnonex.Bookmark {
    /// <summary>
    /// ブックマーク項目が実装するインターフェイスです。
    /// </summary>
    public interface IBookmarkItem : IAdaptable {
        string FormatName();
        IAdaptable Value {
            get;
        }
        string Key {
            get;
        }
    }

    /// <summary>
    /// ブックマークフォルダの変更通知を受け取るインターフェイスです。
    /// </summary>
    public interface IBookmarkEventListener {
        void RefreshFolder(BookmarkFolder folder);
    }
}
