/*
 * Persists the bookmark tree as a preference node and supplies it to the rest of the program.
 * LoadFrom reads saved text into the root folder without resolving stock codes. The first
 * RootFolder access runs late binding once, and SaveTo writes the tree back. The nested Listeners
 * class passes each folder refresh on to every registered listener.
 */
using System.Windows.Forms;
using System.Collections.Generic;
using Poderosa;
using Velnonex.Data;
using Velnonex.Environment;
using Poderosa.Preferences;

namespace Velnonex.Bookmark {
	public class BookmarkFeature : PreferenceSupplierImpl, IPreferenceLooseNodeContent {
		/// <summary>
		/// Implements the listener interface itself, so FireEvent.RefreshFolder(folder) notifies
		/// registered listeners in the order they were added. A listener added twice is called
		/// twice, and Remove drops one copy.
		/// </summary>
		public class Listeners : IBookmarkEventListener {
			private List<IBookmarkEventListener> _listeners;

			public Listeners() {
				_listeners = new List<IBookmarkEventListener>();
			}
			public void AddEventListener(IBookmarkEventListener l) {
				_listeners.Add(l);
			}
			public void RemoveEventListener(IBookmarkEventListener l) {
				_listeners.Remove(l);
			}

			public void RefreshFolder(BookmarkFolder folder) {
				foreach (IBookmarkEventListener l in _listeners)
					l.RefreshFolder(folder);
			}
		}

		private BookmarkFolder _rootFolder;
		private bool _bound;

		private Listeners _listeners;

		public BookmarkFeature() : base("cyritia.bookmark") {
			_rootFolder = new BookmarkFolder("ブックマーク");
			_listeners = new Listeners();
		}

		public BookmarkFolder RootFolder {
			get {
				AssureLateBind();
				return _rootFolder;
			}
		}

		public Listeners FireEvent {
			get {
				return _listeners;
			}
		}

		public override void InitializePreference(IPreferenceBuilder builder, IPreferenceFolder folder) {
			builder.DefineLooseNode(folder, this, "content");
		}

		public void AddEventListener(IBookmarkEventListener l) {
			_listeners.AddEventListener(l);
		}
		public void RemoveEventListener(IBookmarkEventListener l) {
			_listeners.RemoveEventListener(l);
		}

		public IPreferenceLooseNodeContent Clone() {
			return null;
		}

		public void Reset() {
		}

		/// <summary>
		/// A child entry named "stocks" is the root's own stock list; every other child is read as
		/// a saved subfolder.
		/// </summary>
		public void LoadFrom(Poderosa.StructuredText node) {
			foreach (object o in node.Children) {
				StructuredText.Entry e = o as StructuredText.Entry;
				if (e != null && e.name == "stocks")
					_rootFolder.SetLateBindStocks(e.value);
				else
					_rootFolder.AddItem(BookmarkFolder.LoadFrom((StructuredText)o));
			}
		}

		public void SaveTo(Poderosa.StructuredText node) {
			_rootFolder.SaveContentTo(node);
		}

		/// <summary>
		/// The _bound flag makes this run only once. Deeper folders are bound inside each folder's
		/// own LateBind.
		/// </summary>
		public void AssureLateBind() {
			if (!_bound) {
				_rootFolder.LateBind();
				foreach (BookmarkFolder f in _rootFolder.Folders)
					f.LateBind();
				_bound = true;
			}
		}
	}
}
