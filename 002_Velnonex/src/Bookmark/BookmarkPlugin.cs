using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Poderosa;
using Poderosa.Commands;
using Poderosa.Plugins;
using Poderosa.Sessions;
using Velnonex.Chart;
using Velnonex.Data;
using Velnonex.Environment;
using Velnonex.Forms;

namespace Velnonex.Bookmark {
	/// <summary>
	/// The bookmark list: a tree of the bookmark folders and stocks. A double-click on a stock
	/// opens its chart, in a new tab or in the active chart as FixedPreferences says.
	/// </summary>
	[PluginInfo(ID=BookmarkPlugin.PLUGIN_ID, Version="1.0.0", Author="Dravavan Technology, Inc.", Dependencies="jp.co.dravavan.tactico.chart")]
	public class BookmarkPlugin : PluginBase {
		public const string PLUGIN_ID = "jp.co.dravavan.tactico.bookmark";

		private static BookmarkPlugin _instance;
		private IGeneralCommand _openBookmark;
		private BookmarkListForm _form;

		public static BookmarkPlugin Instance {
			get { return _instance; }
		}

		public override void InitializePlugin(IPoderosaWorld poderosa) {
			base.InitializePlugin(poderosa);
			_instance = this;
			ICoreServices cs = (ICoreServices)poderosa.GetAdapter(typeof(ICoreServices));
			_openBookmark = new GeneralCommandImpl("tactico.openBookmark", "ブックマークを開く", cs.CommandManager.CommandCategories.Dialogs, new ExecuteDelegate(OpenBookmark));
			cs.CommandManager.Register(_openBookmark);
		}

		public IPoderosaCommand OpenBookamrkCommand {
			get { return _openBookmark; }
		}

		private CommandResult OpenBookmark(ICommandTarget target) {
			if(_form==null || _form.IsDisposed)
				_form = new BookmarkListForm();
			FormUtil.AdjustStyleForModelessSizableDialog(_form, VelnonexPlugin.Instance.MainWindow);
			_form.Show();
			_form.Activate();
			return CommandResult.Succeeded;
		}

		private static void OpenChart(Stock stock) {
			ISessionManager sm = VelnonexPlugin.Instance.SessionManager;
			IPoderosaDocument active = VelnonexPlugin.Instance.ActivePoderosaWindow.DocumentTabFeature.ActiveDocument;
			ChartSessionBase current = active==null? null : active.OwnerSession as ChartSessionBase;
			if(current!=null && !VelnonexRoot.FixedPreferences.OpenBookMarkWithNewTab) {
				current.SetCurrentStockCommand(stock);
				return;
			}
			List<ChartSchema> schemas = new List<ChartSchema>();
			VelnonexRoot.SchemaRoot.CollectStaticChartSchema(schemas);
			if(schemas.Count==0)
				return;
			VelnonexSessionBase s = ChartPlugin.Instance.StaticChartSessionFactory.CreateSession(schemas[0].FullID + "," + stock.Profile.Code);
			sm.StartNewSession(s, VelnonexPlugin.Instance.ActivePoderosaWindow.ViewManager.GetCandidateViewForNewDocument());
			sm.ActivateDocument(s.IPoderosaDocument, ActivateReason.UserOperation);
		}

		private class BookmarkListForm : Form, IBookmarkEventListener {
			private TreeView _tree;

			public BookmarkListForm() {
				Text = "ブックマーク";
				ClientSize = new Size(280, 400);
				_tree = new TreeView();
				_tree.Dock = DockStyle.Fill;
				_tree.LabelEdit = true;
				_tree.AllowDrop = true;
				_tree.HideSelection = false;
				_tree.BeforeLabelEdit += delegate(object sender, NodeLabelEditEventArgs args) { args.CancelEdit = !(args.Node.Tag is BookmarkFolder); };
				_tree.AfterLabelEdit += new NodeLabelEditEventHandler(BookmarkUtil.OnAfterLabelEdit);
				_tree.NodeMouseDoubleClick += delegate(object sender, TreeNodeMouseClickEventArgs args) {
					StockBookmark sb = args.Node.Tag as StockBookmark;
					if(sb!=null) OpenChart(sb.Stock);
				};
				_tree.KeyDown += new KeyEventHandler(OnTreeKeyDown);
				_tree.ItemDrag += delegate(object sender, ItemDragEventArgs args) { _tree.DoDragDrop(args.Item, DragDropEffects.Move); };
				_tree.DragOver += delegate(object sender, DragEventArgs args) { args.Effect = DropTarget(args)!=null? DragDropEffects.Move : DragDropEffects.None; };
				_tree.DragDrop += new DragEventHandler(OnDragDrop);

				ToolStrip bar = new ToolStrip();
				bar.Items.Add("新しいフォルダ", null, new EventHandler(OnNewFolder));
				bar.Items.Add("削除", null, delegate { RemoveSelected(); });
				Controls.Add(_tree);
				Controls.Add(bar);

				VelnonexRoot.Bookmark.AddEventListener(this);
				Rebuild();
			}

			protected override void OnFormClosed(FormClosedEventArgs e) {
				VelnonexRoot.Bookmark.RemoveEventListener(this);
				base.OnFormClosed(e);
			}

			public void RefreshFolder(BookmarkFolder folder) {
				Rebuild();
			}

			private void Rebuild() {
				_tree.Nodes.Clear();
				_tree.Nodes.Add(BookmarkUtil.CreateTreeNode(VelnonexRoot.Bookmark.RootFolder, false));
				_tree.ExpandAll();
			}

			private void Changed() {
				Rebuild();
				VelnonexPlugin.Instance.PoderosaPreference.Flush();
			}

			private void OnNewFolder(object sender, EventArgs args) {
				TreeNode n = _tree.SelectedNode;
				BookmarkFolder parent = n==null? null : (n.Tag as BookmarkFolder ?? n.Parent.Tag as BookmarkFolder);
				if(parent==null) parent = VelnonexRoot.Bookmark.RootFolder;
				parent.AddItem(new BookmarkFolder(parent.GetNewFolderCandidateName()));
				Changed();
			}

			private void OnTreeKeyDown(object sender, KeyEventArgs args) {
				if(args.KeyCode==Keys.Delete)
					RemoveSelected();
				else if(args.KeyCode==Keys.F2 && _tree.SelectedNode!=null)
					_tree.SelectedNode.BeginEdit();
			}

			private void RemoveSelected() {
				TreeNode n = _tree.SelectedNode;
				if(n==null || n.Parent==null)
					return;
				((BookmarkFolder)n.Parent.Tag).RemoveItem((IBookmarkItem)n.Tag);
				Changed();
			}

			// The folder a dragged node may be dropped into: the folder under the mouse or the folder
			// of the stock under it, never the node itself or one of its descendants.
			private TreeNode DropTarget(DragEventArgs args) {
				TreeNode dragged = (TreeNode)args.Data.GetData(typeof(TreeNode));
				TreeNode target = _tree.GetNodeAt(_tree.PointToClient(new Point(args.X, args.Y)));
				if(dragged==null || target==null || dragged.Parent==null)
					return null;
				if(!(target.Tag is BookmarkFolder))
					target = target.Parent;
				return BookmarkUtil.IsAncestorOf(dragged, target)? null : target;
			}

			private void OnDragDrop(object sender, DragEventArgs args) {
				TreeNode target = DropTarget(args);
				if(target==null)
					return;
				TreeNode dragged = (TreeNode)args.Data.GetData(typeof(TreeNode));
				IBookmarkItem item = (IBookmarkItem)dragged.Tag;
				((BookmarkFolder)dragged.Parent.Tag).RemoveItem(item);
				((BookmarkFolder)target.Tag).AddItem(item);
				Changed();
			}
		}
	}
}
