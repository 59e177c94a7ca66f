using System;
using System.Drawing;
using System.Windows.Forms;
using Velnonex.Forms;

namespace Velnonex.Bookmark {
	/// <summary>
	/// Picks a bookmark folder; "新しいフォルダ" adds a folder under the selected one.
	/// </summary>
	public class SelectBookmarkFolderDialog : Form {
		private TreeView _tree;
		private BookmarkFolder _resultFolder;

		public SelectBookmarkFolderDialog() {
			Text = "ブックマークへ追加";
			ClientSize = new Size(320, 320);
			FormUtil.AdjustStyleForModalDialog(this);

			_tree = new TreeView();
			_tree.Location = new Point(8, 8);
			_tree.Size = new Size(304, 264);
			_tree.HideSelection = false;
			_tree.LabelEdit = true;
			_tree.AfterLabelEdit += new NodeLabelEditEventHandler(BookmarkUtil.OnAfterLabelEdit);
			TreeNode root = BookmarkUtil.CreateTreeNode(VelnonexRoot.Bookmark.RootFolder, true);
			_tree.Nodes.Add(root);
			_tree.ExpandAll();
			_tree.SelectedNode = root;

			Button newFolder = new Button();
			newFolder.Text = "新しいフォルダ(&N)";
			newFolder.FlatStyle = FlatStyle.System;
			newFolder.Location = new Point(8, 284);
			newFolder.Size = new Size(120, 24);
			newFolder.Click += new EventHandler(OnNewFolder);

			Button ok = FormUtil.CreateOKButton(new EventHandler(OnOK));
			ok.Location = new Point(152, 284);
			Button cancel = FormUtil.CreateCancelButton();
			cancel.Location = new Point(236, 284);
			AcceptButton = ok;
			CancelButton = cancel;

			Controls.AddRange(new Control[] { _tree, newFolder, ok, cancel });
		}

		public BookmarkFolder ResultFolder {
			get {
				return _resultFolder;
			}
		}

		private void OnNewFolder(object sender, EventArgs args) {
			TreeNode parent = _tree.SelectedNode;
			BookmarkFolder pf = (BookmarkFolder)parent.Tag;
			BookmarkFolder f = new BookmarkFolder(pf.GetNewFolderCandidateName());
			pf.AddItem(f);
			VelnonexRoot.Bookmark.FireEvent.RefreshFolder(pf);
			TreeNode node = BookmarkUtil.CreateTreeNode(f, true);
			parent.Nodes.Add(node);
			_tree.SelectedNode = node;
			node.BeginEdit();
		}

		private void OnOK(object sender, EventArgs args) {
			_resultFolder = (BookmarkFolder)_tree.SelectedNode.Tag;
		}
	}
}
