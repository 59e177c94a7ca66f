/*
 * Mirrors a bookmark folder tree into WinForms TreeNodes, checks label edits, and collects stocks
 * from folders. Each node's Tag holds its folder or bookmark item, and the edit handler uses that
 * Tag to apply a rename to the model.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Velnonex.Data;

namespace Velnonex.Bookmark {
	public static class BookmarkUtil {
		public static TreeNode CreateTreeNode(BookmarkFolder folder, bool folder_only) {
			TreeNode node = new TreeNode(folder.Name);
			node.ImageIndex = 2; //フォルダマーク
			node.SelectedImageIndex = node.ImageIndex;
			node.Tag = folder;
			CreateTreeNodeAndAppend(node, folder, folder_only);
			return node;
		}

		/// <summary>
		/// Adds child folders, recursively, before items, so folders appear above stocks. With
		/// folder_only set, items are left out.
		/// </summary>
		public static void CreateTreeNodeAndAppend(TreeNode parent, BookmarkFolder folder, bool folder_only) {
			foreach (BookmarkFolder f in folder.Folders) {
				parent.Nodes.Add(CreateTreeNode(f, folder_only));
			}
			if (!folder_only) {
				foreach (IBookmarkItem item in folder.Items) {
					TreeNode n = new TreeNode(item.FormatName());
					n.ImageIndex = 7;
					n.SelectedImageIndex = n.ImageIndex;
					n.Tag = item;
					parent.Nodes.Add(n);
				}
			}
		}

		/// <summary>
		/// The root node is never renamed. A null Label falls back to the current text. An empty
		/// name, or one equal to a sibling's text, cancels the edit and reopens the editor. Only
		/// folder nodes update the model's name.
		/// </summary>
		public static void OnAfterLabelEdit(object sender, NodeLabelEditEventArgs args) {
			TreeNode node = args.Node;
			if (node.Parent == null)
				return;

			string label = args.Label == null ? node.Text : args.Label;
			if (String.IsNullOrEmpty(label)) {
				BUtil.ShowWarningMessageBox("名前を空にはできません");
				args.CancelEdit = true;
				node.BeginEdit();
				return;
			}

			foreach (TreeNode n in node.Parent.Nodes) {
				if (n != node && n.Text == label) {
					BUtil.ShowWarningMessageBox("既に同名の子要素があります");
					args.CancelEdit = true;
					node.BeginEdit();
					return;
				}
			}

			BookmarkFolder f = node.Tag as BookmarkFolder;
			if (f != null)
				f.Name = label;
		}

		/// <summary>
		/// Walks up from y through its parents, so a node counts as its own ancestor and
		/// IsAncestorOf(n, n) is true.
		/// </summary>
		public static bool IsAncestorOf(TreeNode x, TreeNode y) {
			while (y != null) {
				if (x == y)
					return true;
				y = y.Parent;
			}
			return false;
		}

		/// <summary>
		/// Looks only at the folder's direct items, not at subfolders, and compares Value with
		/// stock by reference.
		/// </summary>
		public static bool ContainsStockBookmark(BookmarkFolder folder, Stock stock) {
			foreach (IBookmarkItem item in folder.Items) {
				StockBookmark s = item as StockBookmark;
				if (s != null && s.Value == stock)
					return true;
			}
			return false;
		}

		public static List<Stock> GetStocksInFolder(BookmarkFolder folder, bool recursive) {
			List<Stock> ret = new List<Stock>();
			InternalGetStocksInFolder(folder, recursive, ret);
			return ret;
		}

		/// <summary>
		/// Adds the folder's own stocks before descending into subfolders; a stock bookmarked in
		/// several folders appears once for each occurrence.
		/// </summary>
		private static void InternalGetStocksInFolder(BookmarkFolder folder, bool recursive, List<Stock> collection) {
			foreach (IBookmarkItem item in folder.Items) {
				StockBookmark s = item as StockBookmark;
				if (s != null)
					collection.Add(s.Stock);
			}
			if (recursive) {
				foreach (BookmarkFolder f in folder.Folders)
					InternalGetStocksInFolder(f, recursive, collection);
			}
		}


	}
}
