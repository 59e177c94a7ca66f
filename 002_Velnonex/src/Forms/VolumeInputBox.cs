/*
 * A read-only text box that edits a non-negative integer only through intercepted keystrokes,
 * showing it with comma grouping (Volume) or with a point before the last two digits (FX2).
 * ProcessDialogKey sends digit, Delete and Backspace keys to helpers that splice the current text,
 * reparse every digit with GetTextAsInt, reformat with SetTextByInt and then call
 * ValueChangeByKey. The last ZeroFixedDigits characters are fixed and cannot be edited by caret
 * edits. Escape restores the text saved when focus arrived, and Up/Down/plus/minus go to
 * UnitChangeHandler when one is set.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

namespace Velnonex.Forms {
	public class VolumeInputBox : TextBox {
		int _zeroFixedDigits;
		StyleT _style;
		string _savedValue;
		int _maximumValue;
		ValueChangeByKeyDelegate _valueChangeByKey;
		UnitChangeDelegate _unitChange;
		
		public enum StyleT { Volume, FX2 };
		public delegate void ValueChangeByKeyDelegate(int newvalue);
		public delegate void UnitChangeDelegate(bool increment);
		
		public VolumeInputBox() {
			// ReadOnly stops the TextBox from editing its own text, so every change comes from the
			// key handling below.
			ReadOnly = true;
			BackColor = SystemColors.Window;
			ForeColor = SystemColors.WindowText;
			// An empty menu replaces the default text box context menu, so its cut and paste
			// entries are not offered.
			ContextMenuStrip = new ContextMenuStrip();
			TextAlign = HorizontalAlignment.Right;
			// ProcessNumKey compares against this length to refuse a new digit when the box is
			// full and nothing is selected.
			MaxLength = 10;
			MaximumValue = 100000000;
			_style = StyleT.Volume;
		}
		public int ZeroFixedDigits {
			get { return _zeroFixedDigits; }
			set { _zeroFixedDigits = value; }
		}
		public StyleT Style {
			get { return _style; }
			set { _style = value; }
		}
		public int MaximumValue {
			get { return _maximumValue; }
			set { _maximumValue = value; }
		}
		/// <summary>
		/// Ten raised to ZeroFixedDigits, e.g. 2 fixed digits gives 100.
		/// </summary>
		public int UnitValue {
			get {
				int value = 1;
				for (int i = 0; i < ZeroFixedDigits; i++) {
					value *= 10;
				}
				return value;
			}
		}
		public ValueChangeByKeyDelegate ValueChangeByKey {
			get { return _valueChangeByKey; }
			set { _valueChangeByKey = value; }
		}
		public UnitChangeDelegate UnitChangeHandler {
			get { return _unitChange; }
			set { _unitChange = value; }
		}
		public int GetTextAsInt() {
			return GetTextAsInt(Text);
		}
		/// <summary>
		/// Skips every non-digit, so "1,234" and "12.34" both give 1234, and empty text gives 0.
		/// </summary>
		int GetTextAsInt(string text) {
			int value = 0;
			foreach (char ch in text) {
				if ('0' <= ch && ch <= '9') {
					value = value * 10 + (ch - '0');
				}
			}
			return value;
		}
		public void SetTextByInt(int value) {
			// Zero becomes ZeroFixedDigits zeros, and empty text when ZeroFixedDigits is 0.
			if (value == 0) {
				Text = new string('0', _zeroFixedDigits);
				return;
			}
			StringBuilder builder = new StringBuilder();
			string str = value.ToString();
			if (_style == StyleT.Volume) {
				int tail = 0;
				int headlen = str.Length;
				while (headlen > 0) {
					// The first group takes the remainder of the length by 3 (or 3 if none), then
					// full groups follow, e.g. 1234567 gives "1" then "234" then "567", making
					// "1,234,567".
					int len = headlen % 3;
					if (len == 0) {
						len = 3;
					}
					if (builder.Length > 0) {
						builder.Append(',');
					}
					builder.Append(str.Substring(tail, len));
					tail += len;
					headlen -= len;
				}
			}
			else if (_style == StyleT.FX2) {
				// The point goes before the last two digits, e.g. 12345 becomes "123.45"; values
				// under three digits, like 45, get no point.
				if (str.Length >= 3) {
					int index = str.Length - 3;
					builder.Append(str.Substring(0, index + 1)).Append('.').Append(str.Substring(index + 1));
				}
				else {
					builder.Append(str);
				}
			}
			Text = builder.ToString();
		}
		protected override void OnGotFocus(EventArgs e) {
			base.OnGotFocus(e);
			// Saved for Escape; the selection then covers everything but the fixed tail so a typed
			// digit replaces the editable part, e.g. "1,200" with 2 fixed digits selects "1,2".
			_savedValue = Text;
			int selen = Text.Length - ZeroFixedDigits;
			if (selen > 0) {
				SelectionStart = 0;
				SelectionLength = selen;
			}
		}
		/// <summary>
		/// Returning false lets these keys reach ProcessDialogKey instead of the TextBox's own
		/// handling.
		/// </summary>
		protected override bool IsInputKey(Keys keyData) {
			switch (keyData) {
			case Keys.Up:
			case Keys.Down:
			case Keys.Oemplus:
			case Keys.OemMinus:
				return false;
			}
			return base.IsInputKey(keyData);
		}
	    protected override bool ProcessDialogKey(Keys keyData) {
	    	// Masking off modifiers makes Shift plus a digit key enter that digit too.
	    	Keys code = keyData & Keys.KeyCode;
			if ((int)Keys.D0 <= (int)code && (int)code <= (int)Keys.D9) {	// Alphabetic rows
				ProcessNumKey(code - Keys.D0);
				return true;
			}
			else if ((int)Keys.NumPad0 <= (int)code && (int)code <= (int)Keys.NumPad9) {	// Numeric Key pad
				ProcessNumKey(code - Keys.NumPad0);
				return true;
			}
			else if (code == Keys.Delete) {	// Delete
				ProcessDeleteKey(true);
				return true;
			}
			else if (code == Keys.Back) {	// Back (Delete to left)
				ProcessDeleteKey(false);
				return true;
			}
			else if (code == Keys.Escape) {
				// Restores the text without calling ValueChangeByKey.
				Text = _savedValue;
				return true;
			}

			else if (_unitChange != null) {
				switch (code) {
				case Keys.Up:
				case Keys.Oemplus:
				case Keys.Add:
					_unitChange(true);
					return true;
				case Keys.Down:
				case Keys.OemMinus:
				case Keys.Subtract:
					_unitChange(false);
					return true;
				}
			}
			return base.ProcessDialogKey(keyData);
	    }
	    /// <summary>
	    /// Inserts a digit in place of the selection and keeps the caret the same number of
	    /// characters from the right end, e.g. caret after "1,2" in "1,234" and key 5 gives 12534,
	    /// shown as "12,534" with the caret after "12,5".
	    /// </summary>
	    void ProcessNumKey(int value) {
			string oldtext = Text;
			if (SelectionLength == 0 && oldtext.Length == MaxLength) {
				return;
			}
			int selsta = SelectionStart;
			int selend = SelectionStart+SelectionLength;
			// Refuses a leading zero, including a zero typed over a selection that starts at
			// position 0.
			if (value == 0 && selsta == 0) {
				return;
			}

			int rightlen = oldtext.Length - selend;
			StringBuilder builder = new StringBuilder();
			// The caret or selection reaches into the fixed tail; only a full selection is
			// accepted, giving the digit followed by the fixed zeros, e.g. key 5 with 2 fixed
			// digits gives 500.
			if (rightlen < ZeroFixedDigits) {
				if (SelectionLength != oldtext.Length) {
					return;
				}
				builder.Append((char)('0'+value));
				for (int i = 0; i < ZeroFixedDigits; i++) {
					builder.Append('0');
				}
				rightlen = ZeroFixedDigits;
			}
			else {
				if (selsta > 0) {
					builder.Append(oldtext.Substring(0, selsta));
				}
				builder.Append((char)('0'+value));
				if (selend < oldtext.Length) {
					builder.Append(oldtext.Substring(selend));
				}
			}
			int intval = GetTextAsInt(builder.ToString());

			// A value above MaximumValue is dropped and the text stays unchanged.
			if (intval > _maximumValue) {
				return;
			}
			SetTextByInt(intval);
			if (_valueChangeByKey != null) {
				_valueChangeByKey(intval);
			}
			SelectionStart = System.Math.Max(0, Text.Length - rightlen);
			SelectionLength = 0;
	    }
	    /// <summary>
	    /// Removes the selection, or one character beside the caret, and keeps the caret the same
	    /// distance from the right end.
	    /// </summary>
	    void ProcessDeleteKey(bool is_delete) {
			string oldtext = Text;
			if (is_delete && oldtext.Length == SelectionStart) {
				return;
			}
			if (! is_delete && SelectionStart == 0) {
				return;
			}

			int start = SelectionStart;
			int rightlen = oldtext.Length - start - SelectionLength;
			int length = SelectionLength;
			if (length == 0) {
				if (is_delete) {
					length = 1;
					rightlen--;
					// A comma is removed together with the digit past it, e.g. Delete with the
					// caret just before the comma in "1,234" removes ",2" and leaves 134.
					if (oldtext[start] == ',') {
						length++;
						rightlen--;
					}
				}
				else {
					length = 1;
					start--;
					// Backspace just after a comma removes the digit before it too, e.g. caret
					// after "1," in "1,234" leaves 234.
					if (start >= 0 && oldtext[start] == ',') {
						length++;
						start--;
					}
				}
			}
			// Refuses edits that would run past the start or into the fixed tail.
			if (start < 0 || rightlen < ZeroFixedDigits) {
				return;
			}
			StringBuilder builder = new StringBuilder();
			if (start > 0) {
				builder.Append(oldtext.Substring(0, start));
			}
			if (start + length < oldtext.Length) {
				builder.Append(oldtext.Substring(start + length));
			}
			int intval = GetTextAsInt(builder.ToString());
			SetTextByInt(intval);
			if (_valueChangeByKey != null) {
				_valueChangeByKey(intval);
			}
			SelectionStart = System.Math.Max(0, Text.Length - rightlen);
			SelectionLength = 0;
	    }
	}
}
