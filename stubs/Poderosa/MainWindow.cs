// Stand-in for the Poderosa platform: the main window Form, the window manager and the menu builder.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Poderosa.Boot;
using Poderosa.Commands;
using Poderosa.Plugins;
using Poderosa.Sessions;
using Poderosa.View;

namespace Poderosa.Forms {
    internal class WindowManager : IWindowManager, IWinFormsService {
        // the menu bar: one menu per point, in this order; a menu with no group registered is hidden
        internal static readonly string[,] MENUS = {
            { "org.poderosa.menu.file", "ファイル(&F)" },
            { "org.poderosa.menu.edit", "編集(&E)" },
            { "org.poderosa.menu.tool", "ツール(&T)" },
            { "org.poderosa.menu.window", "ウィンドウ(&W)" },
            { "org.poderosa.menu.help", "ヘルプ(&H)" },
        };

        private readonly List<MainWindowForm> _windows = new List<MainWindowForm>();
        private MainWindowForm _active;

        // after the last window closed it stays the (disposed) last one: the program's data thread and
        // timer still marshal to it until the plug-ins are terminated, and drop their work once it is disposed
        public IPoderosaMainWindow ActiveWindow {
            get { return _active != null && (!_active.IsDisposed || _windows.Count == 0) ? _active : _windows.FirstOrDefault(); }
        }
        public IPoderosaMainWindow[] MainWindows {
            get { return _windows.ToArray(); }
        }
        internal List<MainWindowForm> Windows {
            get { return _windows; }
        }
        internal void SetActive(MainWindowForm w) {
            _active = w;
        }

        public void RefreshToolBar() {
            foreach (MainWindowForm w in _windows)
                w.RefreshToolBar();
        }

        internal MainWindowForm WindowOf(IPoderosaView view) {
            return view == null ? null : _windows.FirstOrDefault(w => w.HasView(view));
        }

        public IAdaptable GetAdapter(Type adapter) {
            return adapter.IsInstanceOfType(this) ? this : null;
        }
    }

    internal static class MenuBuilder {
        public static void Fill(ToolStripItemCollection items, IEnumerable<IPoderosaMenuGroup> groups, ICommandTarget target, ICommandManager cm) {
            foreach (IPoderosaMenuGroup g in groups) {
                IPoderosaMenu[] children = Safe(() => g.ChildMenus, null);
                if (children == null || children.Length == 0)
                    continue;
                if (g.ShowSeparator && items.Count > 0)
                    items.Add(new ToolStripSeparator());
                foreach (IPoderosaMenu m in children) {
                    if (m != null)
                        items.Add(Create(m, target, cm));
                }
            }
        }

        private static ToolStripMenuItem Create(IPoderosaMenu m, ICommandTarget target, ICommandManager cm) {
            ToolStripMenuItem mi = new ToolStripMenuItem(m.Text);
            bool enabled = Safe(() => m.IsEnabled(target), false);
            mi.Checked = Safe(() => m.IsChecked(target), false);
            IPoderosaMenuFolder folder = m as IPoderosaMenuFolder;
            IPoderosaMenuItem item = m as IPoderosaMenuItem;
            if (folder != null) {
                Fill(mi.DropDownItems, Safe(() => folder.ChildGroups, null) ?? new IPoderosaMenuGroup[0], target, cm);
                enabled &= mi.DropDownItems.Count > 0;
            }
            else if (item != null) {
                IPoderosaCommand cmd = item.AssociatedCommand;
                enabled &= cmd != null && Safe(() => cmd.CanExecute(target), false);
                IGeneralCommand gc = cmd as IGeneralCommand;
                if (gc != null && cm.CurrentKeyBinds.GetKey(gc) != Keys.None)
                    mi.ShortcutKeyDisplayString = new KeysConverter().ConvertToString(cm.CurrentKeyBinds.GetKey(gc));
                mi.Click += delegate { cm.Execute(cmd, target); };
            }
            mi.Enabled = enabled;
            return mi;
        }

        internal static T Safe<T>(Func<T> f, T failed) {
            try {
                return f();
            }
            catch (Exception ex) {
                RuntimeUtil.ReportException(ex);
                return failed;
            }
        }
    }

    internal class MainWindowForm : Form, IPoderosaMainWindow, IDocumentTabFeature, IStatusBar, IViewManager {
        private readonly PoderosaApplication _app;
        private readonly MenuStrip _menu = new MenuStrip();
        private readonly List<ToolStrip> _toolBars = new List<ToolStrip>();
        private readonly ToolStrip _tabs = new ToolStrip();
        private readonly Panel _documentArea = new Panel();
        private readonly StatusStrip _status = new StatusStrip();
        private readonly ToolStripStatusLabel _statusText = new ToolStripStatusLabel();
        private readonly ToolStripStatusLabel _statusIcon = new ToolStripStatusLabel();
        private readonly List<IPoderosaDocument> _documents = new List<IPoderosaDocument>();
        private readonly Timer _tabTimer = new Timer();
        private IPoderosaView _view;
        private IPoderosaDocument _active;
        private ContextMenuStrip _contextMenu;

        public MainWindowForm(PoderosaApplication app) {
            _app = app;
            Text = WindowManagerConstants.APPLICATION_TITLE ?? PoderosaPluginEnv.WINDOW_CAPTION_KEY ?? "";
            if (WindowManagerConstants.DEFAULT_FORM_ICON != null)
                Icon = WindowManagerConstants.DEFAULT_FORM_ICON;
            Size = new Size(1100, 760);
            StartPosition = FormStartPosition.WindowsDefaultLocation;
            KeyPreview = true;

            _documentArea.Dock = DockStyle.Fill;
            _tabs.Dock = DockStyle.Top;
            _tabs.GripStyle = ToolStripGripStyle.Hidden;
            _tabs.Visible = false;
            _statusText.Spring = true;
            _statusText.TextAlign = ContentAlignment.MiddleLeft;
            _status.Items.Add(_statusText);
            _status.Items.Add(_statusIcon);

            // docking goes from the last added outwards: the document area fills what the others leave
            Controls.Add(_documentArea);
            Controls.Add(_tabs);
            foreach (IToolBarComponent c in ((IToolBarComponent[])app.PluginManagerImpl.FindExtensionPoint(PluginManager.TOOLBAR_ID).GetExtensions()).Reverse()) {
                ToolStrip ts = CreateToolBar(c);
                _toolBars.Insert(0, ts);
                Controls.Add(ts);
            }
            Controls.Add(_status);
            Controls.Add(_menu);
            MainMenuStrip = _menu;
            for (int i = 0; i < WindowManager.MENUS.GetLength(0); i++) {
                string id = WindowManager.MENUS[i, 0];
                ToolStripMenuItem top = new ToolStripMenuItem(WindowManager.MENUS[i, 1]);
                top.DropDownOpening += delegate { RebuildMenu(top, id); };
                _menu.Items.Add(top);
            }
            RebuildMenus();

            _view = CreateView();
            Control vc = _view.AsControl();
            vc.Dock = DockStyle.Fill;
            _documentArea.Controls.Add(vc);

            _tabTimer.Interval = 1000;
            _tabTimer.Tick += delegate { RefreshTabs(); };
            _tabTimer.Start();
        }

        private IPoderosaView CreateView() {
            IViewFactory f = null;
            foreach (IViewManagerFactory m in _app.PluginManagerImpl.FindExtensionPoint(PluginManager.MAIN_WINDOW_CONTENT_ID).GetExtensions())
                f = f ?? m.DefaultViewFactory;
            if (f == null) {
                Array a = _app.PluginManagerImpl.FindExtensionPoint(PluginManager.VIEW_FACTORY_ID).GetExtensions();
                f = a.Length > 0 ? (IViewFactory)a.GetValue(0) : null;
            }
            IPoderosaView v = f == null ? null : MenuBuilder.Safe(() => f.CreateNew(this), null);
            return v ?? new PlainView();
        }

        // ---- menus ----
        internal void RebuildMenus() {
            for (int i = 0; i < _menu.Items.Count; i++)
                RebuildMenu((ToolStripMenuItem)_menu.Items[i], WindowManager.MENUS[i, 0]);
        }

        private void RebuildMenu(ToolStripMenuItem top, string pointID) {
            IExtensionPoint p = _app.PluginManagerImpl.FindExtensionPoint(pointID);
            IPoderosaMenuGroup[] groups = p == null ? new IPoderosaMenuGroup[0] : (IPoderosaMenuGroup[])p.GetExtensions();
            top.DropDownItems.Clear();
            MenuBuilder.Fill(top.DropDownItems, groups, this, _app.CommandManager);
            top.Visible = groups.Length > 0;
        }

        public void ShowContextMenu(IPoderosaMenuGroup[] groups, ICommandTarget target, Point screenPoint, ContextMenuFlags flags) {
            if (_contextMenu != null)
                _contextMenu.Dispose();
            _contextMenu = new ContextMenuStrip();
            MenuBuilder.Fill(_contextMenu.Items, groups, target, _app.CommandManager);
            if (_contextMenu.Items.Count > 0)
                _contextMenu.Show(screenPoint);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
            IGeneralCommand c = _app.CommandManager.CurrentKeyBinds.FindCommand(keyData);
            if (c != null && MenuBuilder.Safe(() => c.CanExecute(this), false)) {
                _app.CommandManager.Execute(c, this);
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        // ---- toolbars ----
        private ToolStrip CreateToolBar(IToolBarComponent c) {
            ToolStrip ts = new ToolStrip();
            ts.Dock = DockStyle.Top;
            ts.ImageScalingSize = c.BarImageSize;
            IToolBarElement[] elements = MenuBuilder.Safe(() => c.ToolBarElements, null) ?? new IToolBarElement[0];
            foreach (IToolBarElement e in elements) {
                IToolBarCommandButton b = e as IToolBarCommandButton;
                IToolBarDropDownButton d = e as IToolBarDropDownButton;
                ToolStripItem item;
                if (b != null) {
                    item = new ToolStripButton(b.Text, b.Icon);
                    item.TextImageRelation = Relation(b.ImageAlign);
                    item.Click += delegate { _app.CommandManager.Execute(b.Command, this); RefreshToolBar(); };
                }
                else if (d != null) {
                    ToolStripDropDownButton dd = new ToolStripDropDownButton(d.Text, d.Icon);
                    dd.TextImageRelation = TextImageRelation.ImageBeforeText;
                    dd.DropDownOpening += delegate { FillDropDown(dd, d); };
                    FillDropDown(dd, d);
                    item = dd;
                }
                else
                    continue;
                item.DisplayStyle = item.Image == null ? ToolStripItemDisplayStyle.Text : String.IsNullOrEmpty(item.Text) ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.ImageAndText;
                item.ToolTipText = e.ToolTipText;
                item.Tag = e;
                ts.Items.Add(item);
            }
            return ts;
        }

        private void FillDropDown(ToolStripDropDownButton dd, IToolBarDropDownButton d) {
            dd.DropDownItems.Clear();
            MenuBuilder.Fill(dd.DropDownItems, MenuBuilder.Safe(() => d.MenuGroups, null) ?? new IPoderosaMenuGroup[0], this, _app.CommandManager);
        }

        private static TextImageRelation Relation(ContentAlignment a) {
            switch (a) {
                case ContentAlignment.TopCenter: return TextImageRelation.ImageAboveText;
                case ContentAlignment.BottomCenter: return TextImageRelation.TextAboveImage;
                case ContentAlignment.MiddleRight: return TextImageRelation.TextBeforeImage;
                default: return TextImageRelation.ImageBeforeText;
            }
        }

        public void RefreshToolBar() {
            foreach (ToolStrip ts in _toolBars) {
                foreach (ToolStripItem item in ts.Items) {
                    IToolBarCommandButton b = item.Tag as IToolBarCommandButton;
                    IToolBarDropDownButton d = item.Tag as IToolBarDropDownButton;
                    if (b != null)
                        item.Enabled = MenuBuilder.Safe(() => b.IsEnabled(this), false);
                    else if (d != null)
                        item.Enabled = MenuBuilder.Safe(() => d.IsEnabled(this), false);
                }
            }
        }

        // ---- documents: one tab each, the active one attached to the view ----
        internal IPoderosaView View {
            get { return _view; }
        }
        internal bool HasView(IPoderosaView v) {
            return v == _view;
        }
        internal IPoderosaDocument AttachedDocument { get; set; }

        public IPoderosaView GetCandidateViewForNewDocument() {
            return _view;
        }

        public IPoderosaDocument ActiveDocument {
            get { return _active; }
        }
        public IPoderosaDocument[] Documents {
            get { return _documents.ToArray(); }
        }

        internal int IndexOf(IPoderosaDocument d) {
            return _documents.IndexOf(d);
        }

        internal void InsertDocument(IPoderosaDocument d, int index) {
            if (index < 0 || index > _documents.Count)
                index = _documents.Count;
            _documents.Insert(index, d);
            ToolStripButton tab = new ToolStripButton();
            tab.Tag = d;
            tab.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tab.Click += delegate { _app.SessionManagerImpl.ActivateDocument(d, ActivateReason.UserOperation); };
            tab.MouseUp += delegate(object s, MouseEventArgs e) {
                if (e.Button == MouseButtons.Middle)
                    _app.SessionManagerImpl.CloseDocument(d);
            };
            _tabs.Items.Insert(index, tab);
            if (_tabs.Items.Count == _documents.Count) {
                ToolStripButton close = new ToolStripButton("×");
                close.Alignment = ToolStripItemAlignment.Right;
                close.ToolTipText = "閉じる";
                close.Click += delegate { _app.SessionManagerImpl.CloseDocument(_active); };
                _tabs.Items.Add(close);
            }
            RefreshTabs();
        }

        internal int RemoveDocument(IPoderosaDocument d) {
            int index = _documents.IndexOf(d);
            if (index >= 0) {
                _documents.RemoveAt(index);
                _tabs.Items.RemoveAt(index);
            }
            if (_active == d)
                _active = null;
            RefreshTabs();
            return index;
        }

        internal void ShowActiveDocument(IPoderosaDocument d) {
            _active = d;
            RefreshTabs();
        }

        internal void RefreshTabs() {
            for (int i = 0; i < _documents.Count; i++) {
                ToolStripButton tab = (ToolStripButton)_tabs.Items[i];
                IPoderosaDocument d = _documents[i];
                string caption = MenuBuilder.Safe(() => d.Caption, "") ?? "";
                if (tab.Text != caption)
                    tab.Text = caption;
                Image icon = MenuBuilder.Safe(() => d.Icon, null);
                if (tab.Image != icon)
                    tab.Image = icon;
                tab.Checked = d == _active;
            }
            _tabs.Visible = _documents.Count > 0;
        }

        // ---- IPoderosaMainWindow ----
        public Form AsForm() {
            return this;
        }
        public Control AsControl() {
            return this;
        }
        public IDocumentTabFeature DocumentTabFeature {
            get { return this; }
        }
        public IStatusBar StatusBar {
            get { return this; }
        }
        public IViewManager ViewManager {
            get { return this; }
        }

        public void SetStatusIcon(Image icon) {
            _statusIcon.Image = icon;
        }
        public void SetMainText(string text) {
            _statusText.Text = text;
        }

        public IAdaptable GetAdapter(Type adapter) {
            return _app.AdapterManager.GetAdapter(this, adapter);
        }

        protected override void OnActivated(EventArgs e) {
            base.OnActivated(e);
            _app.WindowManagerImpl.SetActive(this);
        }

        protected override void Dispose(bool disposing) {
            if (disposing)
                _tabTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}
