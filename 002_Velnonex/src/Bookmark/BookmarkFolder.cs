/*
 * A bookmark folder that keeps subfolders and stock bookmarks in two separate lists. Folders
 * loaded from saved text start Unbound: their stock codes stay as a semicolon-separated string
 * until LateBind turns them into StockBookmark items. Most methods call LateBind before touching
 * the lists. Folders and Items do not, so their callers rely on binding having already happened,
 * as BookmarkFeature.RootFolder arranges.
 */
using System;
using System.Collections.Generic;
using Poderosa;
using Velnonex.Data;

namespace Velnonex.Bookmark {
	public class BookmarkFolder :IBookmarkItem, IAdaptable{
		/// <summary>
		/// Unbound means _lateBindStocks has not yet been resolved into items.
		/// </summary>
		public enum FolderStatus {
			Normal,
			Unbound
		}

		private List<BookmarkFolder> _folders;
		private List<IBookmarkItem> _items;
		private string _name;

		private FolderStatus _status;
		private string _lateBindStocks;

		public BookmarkFolder(string name) {
			_name = name;
			_folders = new List<BookmarkFolder>();
			_items = new List<IBookmarkItem>();
			_status = FolderStatus.Normal;
		}

		public string Name {
			get {
				return _name;
			}
			set {
				_name = value;
			}
		}

		public IAdaptable Value {
			get {
				return this;
			}
		}

		public string Key {
			get {
				return _name;
			}
		}

		public string FormatName() {
			return _name;
		}

		public IList<BookmarkFolder> Folders {
			get {
				return _folders;
			}
		}

		public IList<IBookmarkItem> Items {
			get {
				return _items;
			}
		}

		public bool IsEmpty {
			get {
				return _folders.Count == 0 && _items.Count == 0;
			}
		} 

		/// <summary>
		/// Example: with "新しいフォルダ" and "新しいフォルダ - 2" already present, i runs 0, 1, 2 and the method
		/// returns "新しいフォルダ - 3". The suffix " - 1" is never produced.
		/// </summary>
		public string GetNewFolderCandidateName() {
			int i = 0;
			LateBind();

			while (true) {
				System.Text.StringBuilder bld = new System.Text.StringBuilder();
				bld.Append("新しいフォルダ");
				if (i > 0)
					bld.Append(" - ").Append(i + 1);
				string s = bld.ToString();
				if (FindChildFolderByName(s) == null)
					return s;
				i++;
			}
		}

		public BookmarkFolder FindChildFolderByName(string name) {
			LateBind();
			foreach (BookmarkFolder f in _folders)
				if (f.Name == name)
					return f;
			return null;
		}

		public void AddItem(IBookmarkItem item) {
			LateBind();
			if (item is BookmarkFolder)
				_folders.Add((BookmarkFolder)item);
			else
				_items.Add(item);
		}

		public void RemoveItem(IBookmarkItem item) {
			LateBind();
			if (item is BookmarkFolder)
				_folders.Remove((BookmarkFolder)item);
			else
				_items.Remove(item);
		}

		/// <summary>
		/// Places item just before destination in the matching list. If destination is not in that
		/// list, or a folder is placed relative to a non-folder, the item is appended instead.
		/// </summary>
		public void InsertItem(IBookmarkItem item,IBookmarkItem destination) {
			LateBind();
			int pos;
			if (item is BookmarkFolder) {
				pos = destination is BookmarkFolder ? _folders.IndexOf((BookmarkFolder)destination) : -1;
				if (pos != -1)
					_folders.Insert(pos, (BookmarkFolder)item);
				else
					_folders.Add((BookmarkFolder)item);
			}
			else {
				pos = _items.IndexOf(destination);
				if (pos != -1)
					_items.Insert(pos, item);
				else
					_items.Add(item);
			}
		}

		public IAdaptable GetAdapter(Type adapter) {
			return BUtil.DefaultGetAdapter(this, adapter);
		}

		/// <summary>
		/// An empty value is stored as null, but the folder is still marked Unbound.
		/// </summary>
		public void SetLateBindStocks(string v) {
			if (!string.IsNullOrEmpty(v))
				_lateBindStocks = v;
			else
				_lateBindStocks = null;
			_status = FolderStatus.Unbound;
		}
		/// <summary>
		/// Binds subfolders first. Codes not found in the global stock collection are dropped
		/// without notice, and the status returns to Normal so the work happens once.
		/// </summary>
		public void LateBind() {
			if (_status != FolderStatus.Unbound)
				return;
			foreach (BookmarkFolder f in _folders)
				f.LateBind();
			if (!string.IsNullOrEmpty(_lateBindStocks)) {
				string[] ss = _lateBindStocks.Split(new char[] { ';' });
				foreach (string s in ss) {
					AbstractStockProfile sp = VelnonexRoot.GlobalStockCollection.FindExact(s);
					if (sp != null)
						_items.Add(new StockBookmark(sp.Primary));
				}
			}
			_status = FolderStatus.Normal;
		}


		/// <summary>
		/// Each subfolder becomes a child node named after it. The stock codes go into a "stocks"
		/// entry only when there is at least one.
		/// </summary>
		public void SaveContentTo(StructuredText parent) {
			LateBind();
			foreach (BookmarkFolder f in _folders) {
				StructuredText t = new StructuredText(f.Name);
				f.SaveContentTo(t);
				parent.AddChild(t);
			}
			string line = FormatStockBookmarks();
			if (!string.IsNullOrEmpty(line))
				parent.Set("stocks", line);
			_status = FolderStatus.Normal;
		}

		/// <summary>
		/// Joins each item's Key with ';', so two items with keys A and B give "A;B"; no items give
		/// an empty string.
		/// </summary>
		private string FormatStockBookmarks() {
			System.Text.StringBuilder bld = new System.Text.StringBuilder();
			foreach (IBookmarkItem item in _items) {
				if (bld.Length > 0)
					bld.Append(';');
				bld.Append(item.Key);
			}
			return bld.ToString();
		}

		public static BookmarkFolder LoadFrom(StructuredText t) {
			BookmarkFolder f = new BookmarkFolder(t.Name);
			foreach (object r in t.Children) {
				StructuredText.Entry e = r as StructuredText.Entry;
				if (e != null && e.name == "stocks")
					f.SetLateBindStocks(e.value);
				else
					f.AddItem(LoadFrom((StructuredText)r));
			}
			// Marked Unbound even without a stocks entry, so stocks and subfolders resolve on
			// first use.
			f._status = FolderStatus.Unbound;
			return f;
		}
	}
}
