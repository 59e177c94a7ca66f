using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Velnonex.Data;

namespace Velnonex.Checker {
	/// <summary>
	/// 銘柄コードの入力ボックス。入力すると候補の一覧が下に出て、Enterか一覧のクリックで銘柄が決まり
	/// StockChangedが起きる。Escか決まらない入力は最後に正しかった表示(LastCorrectText)に戻す。
	/// </summary>
	public class CodeInputBox : TextBox {
		private const int MAX_CANDIDATES = 20;

		private CodeDropDownDataProvider _dataProvider;
		private ListBox _dropDown;
		private Color _codeColor, _nameColor;
		private string _lastCorrectText;
		private AbstractStockProfile _currentItem;
		private bool _externalChange;
		private bool _keepCaret;

		public event EventHandler StockChanged;

		public CodeInputBox() {
			BorderStyle = BorderStyle.FixedSingle;
			_lastCorrectText = "";
			_codeColor = Color.Yellow;
			_nameColor = Color.White;
			_dropDown = new ListBox();
			_dropDown.Visible = false;
			_dropDown.DrawMode = DrawMode.OwnerDrawFixed;
			_dropDown.DrawItem += new DrawItemEventHandler(OnDrawCandidate);
			_dropDown.MouseClick += delegate { Commit(_dropDown.SelectedItem as AbstractStockProfile); };
			CommitStyle();
		}

		public CodeDropDownDataProvider DataProvider {
			get { return _dataProvider; }
			set { _dataProvider = value; }
		}
		public Color CodeColor {
			get { return _codeColor; }
			set { _codeColor = value; ForeColor = value; }
		}
		public Color NameColor {
			get { return _nameColor; }
			set { _nameColor = value; }
		}
		//次のCommitStyleで反映される
		public Font FontEx { get; set; }
		public string LastCorrectText {
			get { return _lastCorrectText; }
			set { _lastCorrectText = value; }
		}
		public bool EnabledEx {
			get { return Enabled && Visible; }
			set { Enabled = value; }
		}
		//最後に決まった銘柄
		public AbstractStockProfile CurrentItem {
			get { return _currentItem; }
		}

		//色とフォントの変更を反映する
		public void CommitStyle() {
			if (FontEx!=null)
				Font = FontEx;
			ForeColor = _codeColor;
			_dropDown.Font = Font;
			_dropDown.ItemHeight = Font.Height + 2;
		}

		//プログラムからの表示の変更。候補は出さずStockChangedも起こさない
		public void SetTextExternal(string text) {
			_externalChange = true;
			Text = text;
			_externalChange = false;
			HideDropDown();
		}
		public void SetFocusWithoutSelection() {
			_keepCaret = true;
			Focus();
			_keepCaret = false;
			SelectionStart = Text.Length;
			SelectionLength = 0;
		}

		protected override void OnGotFocus(EventArgs e) {
			base.OnGotFocus(e);
			if (!_keepCaret)
				BeginInvokeIfPossible(SelectAll);
		}
		protected override void OnLostFocus(EventArgs e) {
			base.OnLostFocus(e);
			if (!_dropDown.Focused) {
				HideDropDown();
				if (Text!=_lastCorrectText)
					SetTextExternal(_lastCorrectText);
			}
		}

		protected override void OnTextChanged(EventArgs e) {
			base.OnTextChanged(e);
			if (_externalChange || _dataProvider==null || !Focused)
				return;
			List<AbstractStockProfile> c = _dataProvider.FindCandidates(Text, MAX_CANDIDATES);
			if (c.Count==0) {
				HideDropDown();
				return;
			}
			_dropDown.Items.Clear();
			_dropDown.Items.AddRange(c.ToArray());
			_dropDown.SelectedIndex = 0;
			if (!_dropDown.Visible && Parent!=null) {
				_dropDown.BackColor = BackColor;
				_dropDown.Bounds = new Rectangle(Left, Bottom, Width, _dropDown.ItemHeight * Math.Min(c.Count, 10) + 4);
				Parent.Controls.Add(_dropDown);
				_dropDown.BringToFront();
				_dropDown.Visible = true;
			}
		}

		protected override void OnKeyDown(KeyEventArgs e) {
			if (e.KeyCode==Keys.Down || e.KeyCode==Keys.Up) {
				if (_dropDown.Visible && _dropDown.Items.Count>0)
					_dropDown.SelectedIndex = Math.Max(0, Math.Min(_dropDown.Items.Count - 1, _dropDown.SelectedIndex + (e.KeyCode==Keys.Down? 1 : -1)));
				e.Handled = true;
			}
			else if (e.KeyCode==Keys.Enter) {
				Commit(_dropDown.Visible? _dropDown.SelectedItem as AbstractStockProfile : _dataProvider.Resolve(Text));
				e.Handled = e.SuppressKeyPress = true;
			}
			else if (e.KeyCode==Keys.Escape) {
				SetTextExternal(_lastCorrectText);
				SelectAll();
				e.Handled = e.SuppressKeyPress = true;
			}
			else
				base.OnKeyDown(e);
		}

		private void Commit(AbstractStockProfile p) {
			HideDropDown();
			if (p==null) {
				SetTextExternal(_lastCorrectText);
				return;
			}
			_currentItem = p;
			SetTextExternal(CodeDropDownDataProvider.DefaultFormat(p));
			if (StockChanged!=null)
				StockChanged(this, EventArgs.Empty);
		}

		private void HideDropDown() {
			if (_dropDown.Visible) {
				_dropDown.Visible = false;
				if (_dropDown.Parent!=null)
					_dropDown.Parent.Controls.Remove(_dropDown);
			}
		}

		private void OnDrawCandidate(object sender, DrawItemEventArgs e) {
			if (e.Index<0)
				return;
			AbstractStockProfile p = (AbstractStockProfile)_dropDown.Items[e.Index];
			bool selected = (e.State & DrawItemState.Selected)!=0;
			using (Brush back = new SolidBrush(selected? SystemColors.Highlight : _dropDown.BackColor))
				e.Graphics.FillRectangle(back, e.Bounds);
			using (Brush code = new SolidBrush(_codeColor))
			using (Brush name = new SolidBrush(_nameColor)) {
				e.Graphics.DrawString(p.Code, e.Font, code, e.Bounds.Left + 2, e.Bounds.Top + 1);
				e.Graphics.DrawString(p.Name, e.Font, name, e.Bounds.Left + 2 + e.Graphics.MeasureString(p.Code + " ", e.Font).Width, e.Bounds.Top + 1);
			}
		}

		private void BeginInvokeIfPossible(MethodInvoker m) {
			if (IsHandleCreated)
				BeginInvoke(m);
		}

		protected override void Dispose(bool disposing) {
			if (disposing)
				_dropDown.Dispose();
			base.Dispose(disposing);
		}
	}
}
