namespace Velnonex.Screening.Editor
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Text;
    using System.Windows.Forms;
    using Velnonex.Forms;

    /// <summary>
    /// ストラテジエディタ：エディタで作った売買ルールの一覧。作成・編集・削除すると拡張キットのファイルに保存する。
    /// </summary>
    internal class StEditorListDialog : Form
    {
        private ListBox _listBox;
        private Button _newButton;
        private Button _editButton;
        private Button _deleteButton;
        private Button _closeButton;

        public StEditorListDialog()
        {
            FormUtil.AdjustStyleForModalDialog(this);
            Text = "自動売買検証 ストラテジエディタ";
            _listBox = new ListBox();
            _listBox.DoubleClick += delegate { OnEdit(null, null); };
            _newButton = FormUtil.CreateTextButton("新規作成(&N)", new EventHandler(OnNew));
            _editButton = FormUtil.CreateTextButton("編集(&E)", new EventHandler(OnEdit));
            _deleteButton = FormUtil.CreateTextButton("削除(&D)", new EventHandler(OnDelete));
            _closeButton = FormUtil.CreateCancelButton();
            _closeButton.Text = "閉じる";

            _listBox.Bounds = new Rectangle(8, 8, 320, 200);
            _newButton.Bounds = new Rectangle(336, 8, 96, 24);
            _editButton.Bounds = new Rectangle(336, 40, 96, 24);
            _deleteButton.Bounds = new Rectangle(336, 72, 96, 24);
            _closeButton.Bounds = new Rectangle(336, 184, 96, 24);
            ClientSize = new Size(440, 216);
            Controls.AddRange(new Control[] { _listBox, _newButton, _editButton, _deleteButton, _closeButton });
            CancelButton = _closeButton;
            FillList();
        }

        private StEditorSchemaCollection Schemas
        {
            get { return AutoTradingPlugin.Instance.SchemasForEditor; }
        }

        private void FillList()
        {
            _listBox.Items.Clear();
            foreach (AutoTradingSchema s in Schemas.Items)
            {
                _listBox.Items.Add(string.Format("{0} {1}{2}", s.id.Value, s.description.ParseOptionalString(""),
                    s.editor.ParseOptionalString("") == AutoTradingEditorConstants.EDITOR_COMPLETE_SCHEMA ? "" : " (未完成)"));
            }
            _editButton.Enabled = _deleteButton.Enabled = _listBox.Items.Count > 0;
            if (_listBox.Items.Count > 0)
                _listBox.SelectedIndex = 0;
        }

        private void OnNew(object sender, EventArgs args)
        {
            if (VelnonexRoot.SchemaRoot.GUIEditExtensionKit == null)
            {
                BUtil.ShowWarningMessageBox(this, "ストラテジエディタ用の拡張キットがありません");
                return;
            }
            AutoTradingSchema s = new AutoTradingSchema();
            s.id.SetValue(Schemas.CreateNewID());
            s.editor.SetValue(AutoTradingEditorConstants.EDITOR_INCOMPLETE_SCHEMA);
            s.description.SetValue("新しいストラテジ");
            s.longshort.SetValue("long");
            EditForm f = new EditForm(s);
            if (f.ShowDialog(this) == DialogResult.OK)
            {
                Schemas.AddNewSchema(s);
                Save();
            }
            f.Dispose();
        }

        private void OnEdit(object sender, EventArgs args)
        {
            if (_listBox.SelectedIndex < 0)
                return;
            EditForm f = new EditForm(Schemas.SchemaAt(_listBox.SelectedIndex));
            if (f.ShowDialog(this) == DialogResult.OK)
                Save();
            f.Dispose();
        }

        private void OnDelete(object sender, EventArgs args)
        {
            if (_listBox.SelectedIndex < 0)
                return;
            if (MessageBox.Show(this, "選択したストラテジを削除します。よろしいですか？", Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                return;
            Schemas.RemoveAt(_listBox.SelectedIndex);
            Save();
        }

        private void Save()
        {
            try
            {
                Schemas.SaveIfNeeded();
            }
            catch (Exception ex)
            {
                BUtil.ShowWarningMessageBox(this, ex.Message);
            }
            FillList();
        }

        #region 条件の種類
        private static readonly string[] _conditionTypeNames = new string[] { "tomorrowopen", "tomorrowclose", "todayclose", "sashine", "gyakusashine", "yorisashi" };
        private static readonly string[] _conditionTypeLabels = new string[] { "翌日始値", "翌日終値", "当日終値", "翌日指値", "翌日逆指値", "翌日寄指" };

        private static bool NeedsSashine(int typeIndex)
        {
            return typeIndex >= 3;
        }
        #endregion

        /// <summary>
        /// 一つの売買ルールの編集。仕掛け・利益確定・ロスカットの条件を木で組み立てる。
        /// </summary>
        private class EditForm : Form
        {
            private AutoTradingSchema _schema;
            private TextBox _descriptionBox;
            private ComboBox _longShortBox;
            private TabControl _tab;
            private ConditionEditor[] _editors;
            private AutoTradingDateLogControls _dateLog;
            private Button _testButton;
            private Button _okButton;
            private Button _cancelButton;

            public EditForm(AutoTradingSchema schema)
            {
                _schema = schema;
                FormUtil.AdjustStyleForModalDialog(this);
                Text = "ストラテジの編集 - " + schema.id.Value;

                Label dl = FormUtil.CreateLabel("説明(&D)");
                _descriptionBox = new TextBox();
                _descriptionBox.Text = schema.description.ParseOptionalString("");
                Label ll = FormUtil.CreateLabel("売買(&L)");
                _longShortBox = FormUtil.CreateComboBox("買い(ロング)", "売り(ショート)");
                _longShortBox.SelectedIndex = schema.longshort.ParseOptionalString("long") == "short" ? 1 : 0;
                dl.Bounds = new Rectangle(8, 10, 64, 19);
                _descriptionBox.Bounds = new Rectangle(72, 8, 280, 19);
                ll.Bounds = new Rectangle(368, 10, 48, 19);
                _longShortBox.Bounds = new Rectangle(416, 8, 128, 19);

                _tab = new TabControl();
                _tab.Bounds = new Rectangle(8, 36, 560, 300);
                _editors = new ConditionEditor[] {
                    new ConditionEditor("仕掛け", First(schema.entry)),
                    new ConditionEditor("利益確定", First(schema.exit)),
                    new ConditionEditor("ロスカット", First(schema.losscut)) };
                foreach (ConditionEditor e in _editors)
                    _tab.TabPages.Add(e.Page);

                _dateLog = new AutoTradingDateLogControls(AutoTradingDateLogControls.StyleT.StrategyEditor);
                _dateLog._dateGroup.Location = new Point(8, 344);
                _testButton = FormUtil.CreateTextButton("テスト実行(&T)", new EventHandler(OnTestRun));
                _testButton.Bounds = new Rectangle(480, 344, 88, 24);
                _okButton = FormUtil.CreateOKButton();
                _okButton.Click += new EventHandler(OnOK);
                _cancelButton = FormUtil.CreateCancelButton();
                int y = _dateLog._dateGroup.Bottom + 8;
                _cancelButton.Location = new Point(568 - _cancelButton.Width, y);
                _okButton.Location = new Point(_cancelButton.Left - 8 - _okButton.Width, y);
                ClientSize = new Size(576, _okButton.Bottom + 8);
                Controls.AddRange(new Control[] { dl, _descriptionBox, ll, _longShortBox, _tab, _dateLog._dateGroup, _testButton, _okButton, _cancelButton });
                AcceptButton = _okButton;
                CancelButton = _cancelButton;
                _dateLog.InitUI();
                DateTime end = DateTime.Today;
                _dateLog._endDatePicker.Value = end;
                _dateLog._startDatePicker.Value = end.AddYears(-1);
            }

            private static AutoTradingCondition First(Brarevan.ORT.ORCollectionMember<AutoTradingCondition> c)
            {
                return c.Count == 0 ? null : c[0];
            }

            /// <summary>
            /// 画面の内容をスキーマに書く。式が組み立てられればcomplete、未定義の要素があればincomplete。
            /// </summary>
            private void ApplyTo(AutoTradingSchema s)
            {
                string desc = _descriptionBox.Text.Trim();
                s.description.SetValue(desc);
                s.title.SetValue(desc.Length == 0 ? s.id.Value : desc);
                s.longshort.SetValue(_longShortBox.SelectedIndex == 1 ? "short" : "long");
                bool complete = true;
                complete &= _editors[0].ApplyTo(Condition(s.entry));
                complete &= _editors[1].ApplyTo(Condition(s.exit));
                complete &= _editors[2].ApplyTo(Condition(s.losscut));
                s.editor.SetValue(complete ? AutoTradingEditorConstants.EDITOR_COMPLETE_SCHEMA : AutoTradingEditorConstants.EDITOR_INCOMPLETE_SCHEMA);
            }

            private static AutoTradingCondition Condition(Brarevan.ORT.ORCollectionMember<AutoTradingCondition> c)
            {
                if (c.Count == 0)
                    c.Add(new AutoTradingCondition());
                return c[0];
            }

            private void OnOK(object sender, EventArgs args)
            {
                ApplyTo(_schema);
                if (_schema.editor.Value != AutoTradingEditorConstants.EDITOR_COMPLETE_SCHEMA)
                    BUtil.ShowInformationMessageBox("未定義の要素があるので、完成するまで自動売買検証には使えません");
            }

            /// <summary>
            /// 写しのスキーマで、指定の通貨ペアについて検証して結果を見せる。
            /// </summary>
            private void OnTestRun(object sender, EventArgs args)
            {
                try
                {
                    if (_dateLog._testRunStockBox.Items.Count == 0)
                    {
                        BUtil.ShowWarningMessageBox(this, "テスト実行に使う通貨ペアがありません");
                        return;
                    }
                    int start, end;
                    if (!_dateLog.CheckDateRangeWithUI(out start, out end))
                        return;
                    AutoTradingSchema test = new AutoTradingSchema();
                    test.id.SetValue(_schema.id.Value);
                    test.SetOwner(_schema.Owner);
                    ApplyTo(test);
                    if (test.editor.Value != AutoTradingEditorConstants.EDITOR_COMPLETE_SCHEMA)
                    {
                        BUtil.ShowWarningMessageBox(this, "未定義の要素があります");
                        return;
                    }
                    AutoTradingQuery query = new AutoTradingQuery();
                    query.ConstructWithSchema(test);
                    query.SetParameters(start, end, AutoTradingDateLogControls._signalCountValues[_dateLog._signalCountBox.SelectedIndex], _dateLog.TestRunStock);
                    _dateLog.UpdatePreferences();
                    Cursor = Cursors.WaitCursor;
                    AutoTradingExecution exec = new AutoTradingExecution(query);
                    exec.Run();
                    Cursor = Cursors.Default;
                    if (exec.Result.Count == 0)
                    {
                        BUtil.ShowInformationMessageBox("売買は発生しませんでした");
                        return;
                    }
                    exec.Result.Sort();
                    AutoTradingResultPane pane = new AutoTradingResultPane(exec.Result);
                    FormUtil.AdjustStyleForModelessSizableDialog(pane, this);
                    pane.Show();
                }
                catch (Exception ex)
                {
                    Cursor = Cursors.Default;
                    BUtil.ShowWarningMessageBox(this, ex.Message);
                }
            }
        }

        /// <summary>
        /// 一つの条件(と指値)の木の編集。木の節を選んで種類・定数・インジケータを指定する。
        /// </summary>
        private class ConditionEditor
        {
            private static readonly string[] _logicalLabels = new string[] { "未定義", "定数(true/false)", "かつ(AND)", "または(OR)", "否定(NOT)", "比較 >", "比較 <", "比較 >=", "比較 <=", "インジケータ" };
            private static readonly string[] _numericLabels = new string[] { "未定義", "＋", "－", "×", "÷", "条件分岐", "定数", "インジケータ" };

            public TabPage Page;
            private ComboBox _typeBox;
            private TreeView _conditionTree;
            private TreeView _sashineTree;
            private TreeView _activeTree;
            private ComboBox _kindBox;
            private NumericUpDown _childCountBox;
            private TextBox _valueBox;
            private ComboBox _indicatorBox;
            private TextBox _argsBox;
            private Label _argsLabel;
            private Button _applyButton;
            private Label _previewLabel;

            private StLogicalEditorNode _condition;
            private StNumericEditorNode _sashine;
            private List<StEditorIndicatorItem> _indicators;

            public ConditionEditor(string title, AutoTradingCondition cond)
            {
                _condition = ReadTree(cond == null ? null : cond.editorCondition.Value, true) as StLogicalEditorNode ?? StLogicalEditorNode.CreateEmptyNode();
                _sashine = ReadTree(cond == null ? null : cond.editorSashine.Value, false) as StNumericEditorNode ?? StNumericEditorNode.CreateEmptyNode();
                int typeIndex = cond == null ? 0 : Array.IndexOf(_conditionTypeNames, cond.type.ParseOptionalString("tomorrowopen").ToLower());

                _indicators = new List<StEditorIndicatorItem>();
                StEditorIndicators ind = AutoTradingPlugin.Instance.IndicatorsForEditor;
                _indicators.AddRange(ind.OHLCs);
                _indicators.Add(ind.Entry);
                _indicators.Add(ind.DayCount);
                _indicators.AddRange(ind.ExternalItems);

                Page = new TabPage(title);
                Label tl = FormUtil.CreateLabel("約定(&K)");
                _typeBox = FormUtil.CreateComboBox(_conditionTypeLabels);
                _typeBox.SelectedIndex = Math.Max(0, typeIndex);
                _typeBox.SelectedIndexChanged += delegate { UpdateSashineEnabled(); };
                Label cl = FormUtil.CreateLabel("条件");
                _conditionTree = CreateTree();
                Label sl = FormUtil.CreateLabel("指値");
                _sashineTree = CreateTree();

                _kindBox = FormUtil.CreateComboBox();
                _childCountBox = new NumericUpDown();
                _childCountBox.Minimum = 2;
                _childCountBox.Maximum = 9;
                _valueBox = new TextBox();
                _indicatorBox = FormUtil.CreateComboBox();
                foreach (StEditorIndicatorItem item in _indicators)
                    _indicatorBox.Items.Add(item.title.ParseOptionalString(item.id.Value));
                _indicatorBox.SelectedIndexChanged += delegate { UpdateArgsLabel(); };
                _argsLabel = FormUtil.CreateLabel("引数");
                _argsBox = new TextBox();
                _applyButton = FormUtil.CreateTextButton("適用(&A)", new EventHandler(OnApply));
                _previewLabel = FormUtil.CreateLabel("");

                tl.Bounds = new Rectangle(8, 10, 56, 19);
                _typeBox.Bounds = new Rectangle(64, 8, 120, 19);
                cl.Bounds = new Rectangle(8, 36, 200, 19);
                _conditionTree.Bounds = new Rectangle(8, 56, 260, 120);
                sl.Bounds = new Rectangle(8, 180, 200, 19);
                _sashineTree.Bounds = new Rectangle(8, 200, 260, 48);
                Label kl = FormUtil.CreateLabel("節の種類");
                kl.Bounds = new Rectangle(280, 36, 64, 19);
                _kindBox.Bounds = new Rectangle(344, 34, 196, 19);
                Label nl = FormUtil.CreateLabel("項の数");
                nl.Bounds = new Rectangle(280, 62, 64, 19);
                _childCountBox.Bounds = new Rectangle(344, 60, 48, 19);
                Label vl = FormUtil.CreateLabel("定数");
                vl.Bounds = new Rectangle(280, 88, 64, 19);
                _valueBox.Bounds = new Rectangle(344, 86, 96, 19);
                Label il = FormUtil.CreateLabel("インジケータ");
                il.Bounds = new Rectangle(280, 114, 64, 19);
                _indicatorBox.Bounds = new Rectangle(344, 112, 196, 19);
                _argsLabel.Bounds = new Rectangle(280, 140, 64, 19);
                _argsBox.Bounds = new Rectangle(344, 138, 96, 19);
                _applyButton.Bounds = new Rectangle(452, 164, 88, 24);
                _previewLabel.Bounds = new Rectangle(8, 252, 532, 19);
                Page.Controls.AddRange(new Control[] { tl, _typeBox, cl, _conditionTree, sl, _sashineTree, kl, _kindBox, nl, _childCountBox,
                    vl, _valueBox, il, _indicatorBox, _argsLabel, _argsBox, _applyButton, _previewLabel });

                _activeTree = _conditionTree;
                Rebuild();
                UpdateSashineEnabled();
            }

            private TreeView CreateTree()
            {
                TreeView t = new TreeView();
                t.HideSelection = false;
                t.AfterSelect += new TreeViewEventHandler(OnNodeSelected);
                return t;
            }

            // 読めなければ空の木から
            private static StEditorNodeBase ReadTree(string format, bool logical)
            {
                if (string.IsNullOrEmpty(format) || format.Trim().Length == 0)
                    return null;
                try
                {
                    return StEditorNodeBase.Deserialize(format);
                }
                catch (Exception ex)
                {
                    BUtil.ShowWarningMessageBox(string.Format("{0}の条件を読めませんでした。\n{1}", logical ? "" : "指値", ex.Message));
                    return null;
                }
            }

            private void UpdateSashineEnabled()
            {
                _sashineTree.Enabled = NeedsSashine(_typeBox.SelectedIndex);
                UpdatePreview();
            }

            private void Rebuild()
            {
                Fill(_conditionTree, _condition);
                Fill(_sashineTree, _sashine);
                UpdatePreview();
            }

            private static void Fill(TreeView tree, StEditorNodeBase root)
            {
                tree.BeginUpdate();
                tree.Nodes.Clear();
                tree.Nodes.Add(CreateTreeNode(root));
                tree.ExpandAll();
                tree.EndUpdate();
            }

            private static TreeNode CreateTreeNode(StEditorNodeBase nd)
            {
                TreeNode tn = new TreeNode(nd.Label);
                tn.Tag = nd;
                foreach (StEditorNodeBase c in nd.GetChildNodesAsArray())
                    tn.Nodes.Add(CreateTreeNode(c));
                return tn;
            }

            private void UpdatePreview()
            {
                StringBuilder b = new StringBuilder();
                _condition.TryBuildExpression(b, BuildExpressionMode.Preview);
                if (NeedsSashine(_typeBox.SelectedIndex))
                {
                    b.Append("    指値: ");
                    _sashine.TryBuildExpression(b, BuildExpressionMode.Preview);
                }
                _previewLabel.Text = b.ToString();
            }

            private void OnNodeSelected(object sender, TreeViewEventArgs args)
            {
                _activeTree = (TreeView)sender;
                StEditorNodeBase nd = (StEditorNodeBase)args.Node.Tag;
                _kindBox.Items.Clear();
                StLogicalEditorNode ln = nd as StLogicalEditorNode;
                if (ln != null)
                {
                    _kindBox.Items.AddRange(_logicalLabels);
                    _kindBox.SelectedIndex = (int)ln.NodeType;
                }
                else
                {
                    _kindBox.Items.AddRange(_numericLabels);
                    _kindBox.SelectedIndex = (int)((StNumericEditorNode)nd).NodeType;
                }
                _childCountBox.Value = Math.Max(2, Math.Min(9, nd.ChildCount));
                StEditorNodeConstantArgument ca = nd.Argument as StEditorNodeConstantArgument;
                _valueBox.Text = ca == null ? "" : ca.FormatLabel();
                StEditorNodeIndicatorArgument ia = nd.Argument == null ? null : nd.Argument.AsIndicator();
                if (ia != null)
                {
                    _indicatorBox.SelectedIndex = _indicators.IndexOf(ia.ConditionItem);
                    _argsBox.Text = string.Join(",", ia.Args);
                }
            }

            private void UpdateArgsLabel()
            {
                if (_indicatorBox.SelectedIndex < 0)
                    return;
                StEditorIndicatorItem item = _indicators[_indicatorBox.SelectedIndex];
                _argsLabel.Text = "引数 " + string.Join(",", StEditorNodeIndicatorArgument.ArgNames(item));
                _argsBox.Text = string.Join(",", StEditorNodeIndicatorArgument.DefaultArgs(item));
                _argsBox.Enabled = item.HasArgs;
            }

            /// <summary>
            /// 選んだ節を指定の種類に変える。子が空でない節を別の系統に変えることはできない。
            /// </summary>
            private void OnApply(object sender, EventArgs args)
            {
                TreeNode tn = _activeTree.SelectedNode;
                if (tn == null || _kindBox.SelectedIndex < 0)
                    return;
                try
                {
                    StEditorNodeBase nd = (StEditorNodeBase)tn.Tag;
                    StEditorNodeBase[] children;
                    NodeConversionActionResult r;
                    StLogicalEditorNode ln = nd as StLogicalEditorNode;
                    if (ln != null)
                    {
                        LogicalNodeType t = (LogicalNodeType)_kindBox.SelectedIndex;
                        r = ln.TryConversion(t, LogicalChildCount(t), out children);
                        if (r == NodeConversionActionResult.NodeTypeChangeOnly)
                            ln.SetType(t);
                        else if (r == NodeConversionActionResult.ReplaceChildren)
                            ln.Reset(t, children);
                        if (r != NodeConversionActionResult.Deny)
                            ln.SetArgument(CreateArgument(t == LogicalNodeType.Const, t == LogicalNodeType.Indicator, true));
                    }
                    else
                    {
                        StNumericEditorNode nn = (StNumericEditorNode)nd;
                        NumericNodeType t = (NumericNodeType)_kindBox.SelectedIndex;
                        r = nn.TryConversion(t, NumericChildCount(t), out children);
                        if (r == NodeConversionActionResult.NodeTypeChangeOnly)
                            nn.SetType(t);
                        else if (r == NodeConversionActionResult.ReplaceChildren)
                            nn.Reset(t, children);
                        if (r != NodeConversionActionResult.Deny)
                            nn.SetArgument(CreateArgument(t == NumericNodeType.Const, t == NumericNodeType.Indicator, false));
                    }
                    if (r == NodeConversionActionResult.Deny)
                        BUtil.ShowWarningMessageBox("中身のある項があるので、この種類には変えられません。先に項を未定義にしてください。");
                    Rebuild();
                }
                catch (Exception ex)
                {
                    BUtil.ShowWarningMessageBox(ex.Message);
                }
            }

            private int LogicalChildCount(LogicalNodeType t)
            {
                if (StEditorUtil.IsMultipleChildrenAllowed(t))
                    return (int)_childCountBox.Value;
                if (t == LogicalNodeType.Not)
                    return 1;
                return StEditorUtil.IsCompOp(t) ? 2 : 0;
            }

            private int NumericChildCount(NumericNodeType t)
            {
                if (StEditorUtil.IsMultipleChildrenAllowed(t))
                    return (int)_childCountBox.Value;
                if (t == NumericNodeType.Cond)
                    return 3;
                return StEditorUtil.IsArithOp(t) ? 2 : 0;
            }

            private StEditorNodeArgumentBase CreateArgument(bool constant, bool indicator, bool logical)
            {
                if (constant)
                {
                    string v = _valueBox.Text.Trim();
                    if (logical)
                        return new StEditorNodeConstantArgument(v == "false" || v == "0" ? 0.0 : 1.0);
                    return new StEditorNodeConstantArgument(double.Parse(v, System.Globalization.CultureInfo.InvariantCulture));
                }
                if (indicator)
                {
                    if (_indicatorBox.SelectedIndex < 0)
                        throw new VelnonexException("インジケータを選んでください");
                    StEditorIndicatorItem item = _indicators[_indicatorBox.SelectedIndex];
                    string a = _argsBox.Text.Replace(" ", "");
                    return new StEditorNodeIndicatorArgument(item, item.HasArgs && a.Length > 0 ? a.Split(',') : null);
                }
                return null;
            }

            /// <summary>
            /// 保存形式を書き、実行用の式が組み立てられればそれも書く。組み立てられなければfalse。
            /// </summary>
            public bool ApplyTo(AutoTradingCondition cond)
            {
                bool needsSashine = NeedsSashine(_typeBox.SelectedIndex);
                cond.type.SetValue(_conditionTypeNames[_typeBox.SelectedIndex]);
                StringBuilder b = new StringBuilder();
                _condition.Serialize(b);
                cond.editorCondition.SetValue(b.ToString());
                b = new StringBuilder();
                _sashine.Serialize(b);
                cond.editorSashine.SetValue(needsSashine ? b.ToString() : null);
                try
                {
                    b = new StringBuilder();
                    _condition.TryBuildExpression(b, BuildExpressionMode.Run);
                    cond.condition.SetValue(b.ToString());
                    if (needsSashine)
                    {
                        b = new StringBuilder();
                        _sashine.TryBuildExpression(b, BuildExpressionMode.Run);
                        cond.sashine.SetValue(b.ToString());
                    }
                    else
                        cond.sashine.SetValue(null);
                    return true;
                }
                catch (VelnonexException)
                {
                    return false;
                }
            }
        }
    }
}
