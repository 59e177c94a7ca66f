// Stand-in for the Poderosa platform: option panels and the option dialog (Poderosa.Usability).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Poderosa.Commands;
using Poderosa.Preferences;

namespace Poderosa.Usability {
    // one page of the option dialog, registered at org.poderosa.optionpanel. When the dialog opens: InitiUI with the
    // folders named by PreferenceFolderIDsToEdit (same order), then ContentPanel is shown; OK calls Commit on
    // every page (false keeps the dialog open on that page); Dispose when the dialog closes.
    public interface IOptionPanelExtension {
        string Caption { get; }
        Image Icon { get; }
        string[] PreferenceFolderIDsToEdit { get; }
        Panel ContentPanel { get; }
        void InitiUI(IPreferenceFolder[] values);
        bool Commit(IPreferenceFolder[] values);
        void Dispose();
    }

    public interface IOptionDialogPluginInfo {
        IPoderosaMenuGroup PreferencEEditorMenuGroup { get; }   // a menu group whose item opens the option dialog
    }

    internal class OptionDialog : Form {
        private readonly IOptionPanelExtension[] _pages;
        private readonly IPreferenceFolder[][] _folders;
        private readonly IPreferences _preferences;
        private readonly ListView _list = new ListView();
        private readonly Panel _pageArea = new Panel();
        private readonly bool[] _initialized;

        public OptionDialog(IOptionPanelExtension[] pages, IPreferences preferences) {
            _pages = pages;
            _preferences = preferences;
            _folders = new IPreferenceFolder[pages.Length][];
            _initialized = new bool[pages.Length];
            Text = "オプション";
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(760, 520);

            ImageList images = new ImageList { ImageSize = new Size(32, 32), ColorDepth = ColorDepth.Depth32Bit };
            _list.Dock = DockStyle.Left;
            _list.Width = 130;
            _list.View = System.Windows.Forms.View.LargeIcon;
            _list.MultiSelect = false;
            _list.HideSelection = false;
            _list.LargeImageList = images;
            for (int i = 0; i < pages.Length; i++) {
                int image = -1;
                if (pages[i].Icon != null) {
                    images.Images.Add(pages[i].Icon);
                    image = images.Images.Count - 1;
                }
                _list.Items.Add(new ListViewItem(pages[i].Caption, image) { Tag = i });
            }
            _list.SelectedIndexChanged += delegate {
                if (_list.SelectedIndices.Count > 0)
                    ShowPage(_list.SelectedIndices[0]);
            };

            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(4) };
            Button cancel = new Button { Text = "キャンセル", DialogResult = DialogResult.Cancel, Width = 90 };
            Button ok = new Button { Text = "OK", Width = 90 };
            ok.Click += delegate { OnOK(); };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = cancel;

            _pageArea.Dock = DockStyle.Fill;
            _pageArea.Padding = new Padding(8);
            Controls.Add(_pageArea);
            Controls.Add(_list);
            Controls.Add(buttons);

            for (int i = 0; i < pages.Length; i++) {
                string[] ids = pages[i].PreferenceFolderIDsToEdit ?? new string[0];
                _folders[i] = Array.ConvertAll(ids, id => preferences.FindPreferenceFolder(id));
                try {
                    pages[i].InitiUI(_folders[i]);
                    _initialized[i] = true;
                }
                catch (Exception ex) {
                    RuntimeUtil.ReportException(ex);
                }
            }
            if (pages.Length > 0)
                _list.Items[0].Selected = true;
        }

        private void ShowPage(int index) {
            _pageArea.Controls.Clear();
            Panel p = _initialized[index] ? _pages[index].ContentPanel : null;
            if (p != null) {
                p.Dock = DockStyle.Fill;
                _pageArea.Controls.Add(p);
            }
        }

        private void OnOK() {
            for (int i = 0; i < _pages.Length; i++) {
                bool ok;
                try {
                    ok = !_initialized[i] || _pages[i].Commit(_folders[i]);
                }
                catch (Exception ex) {
                    RuntimeUtil.ReportException(ex);
                    ok = false;
                }
                if (!ok) {
                    _list.Items[i].Selected = true;
                    return;
                }
            }
            for (int i = 0; i < _pages.Length; i++) {
                if (_initialized[i]) {
                    foreach (IPreferenceFolder f in _folders[i]) {
                        PreferenceFolder folder = f as PreferenceFolder;
                        if (folder != null)
                            folder.Listeners.ForEach(l => l.OnPreferenceImport(f, f));
                    }
                }
            }
            _preferences.Flush();
            DialogResult = DialogResult.OK;
        }

        protected override void OnFormClosed(FormClosedEventArgs e) {
            _pageArea.Controls.Clear();
            foreach (IOptionPanelExtension p in _pages) {
                try {
                    p.Dispose();
                }
                catch (Exception ex) {
                    RuntimeUtil.ReportException(ex);
                }
            }
            base.OnFormClosed(e);
        }
    }
}
