/*
 * Turns preference strings into lazily built GDI objects for drawing. The SmartColor and SmartFont
 * structs create a brush or font on first use and dispose it when reset, and the DS item classes
 * parse a preference value into them on first access. Every item starts dirty, so the first
 * property read calls Refresh, and Dispose releases the cached GDI object.
 */
using System;
using System.Drawing;
using Poderosa.Preferences;

namespace Velnonex.Drawing {
	/// <summary>
	/// As a struct, a copy shares the cached Brush reference with the original, so clearing one
	/// copy disposes a brush the other still holds.
	/// </summary>
	public struct SmartColor {
		public Color col;
		private Brush _brush;
		public Brush B {
			get {
				if (_brush == null)
					_brush = new SolidBrush(col);
				return _brush;
			}
		}

		public void Set(Color color) {
			Clear();
			col = color;
		}
		public void Clear() {
			if(_brush!=null)
				_brush.Dispose();
			_brush = null;
		}
	}
	public struct SmartFont {
		public string name;
		public float size;
		public FontStyle style;
		private Font _font;

		public Font F {
			get {
				if (_font == null)
					_font = new Font(name, size, style);
				return _font;
			}
		}
		public void Set(string name_, float size_, FontStyle style_) {
			Clear();
			name = name_;
			size = size_;
			style = style_;
		}
		public void Set(SmartFont value) {
			Set(value.name, value.size, value.style);
		}
		public void Clear() {
			if (_font != null) _font.Dispose();
			_font = null;
		}

		public override string ToString() {
			System.Text.StringBuilder bld = new System.Text.StringBuilder();
			bld.Append(name).Append(';').Append(size.ToString());
			if ((style & FontStyle.Bold) != 0) bld.Append(";bold");
			if ((style & FontStyle.Italic) != 0) bld.Append(";italic");
			return bld.ToString();
		}

		/// <summary>
		/// The first token is the name. Later tokens set bold or italic, and a token starting with
		/// a digit is parsed as the size, which defaults to 10 when no such token appears. For
		/// example, "Arial;12;bold" gives Arial, 12, Bold, the same form ToString writes.
		/// </summary>
		public static SmartFont Parse(string value) {
			String[] toks = value.Split(new char[]{';'});
			float size = 10;
			FontStyle style = FontStyle.Regular;

			for (int i = 1; i < toks.Length; i++) {
				String tok = toks[i];
				if (tok == "bold")
					style |= FontStyle.Bold;
				else if (tok == "italic")
					style |= FontStyle.Italic;
				else if ('0' <= tok[0] && tok[0] <= '9')
					float.TryParse(tok, out size);
			}

			SmartFont ret = new SmartFont();
			ret.Set(toks[0], size, style);
			return ret;
		}
		/// <summary>
		/// Always reports success; the value comes straight from Parse.
		/// </summary>
		public static bool TryParse(string value, out SmartFont result) {
			result = SmartFont.Parse(value);
			return true;
		}
	}
	//Brush, Font, PenStyleはユーザがdirtyにすることはない
	public abstract class DSItem {
		/// <summary>
		/// _dirty starts true and nothing in these classes sets it again, so each item refreshes
		/// once, on its first read.
		/// </summary>
		protected IPreferenceItem _pref;
		protected bool _dirty;
		public DSItem(IPreferenceItem pref) {
			_pref = pref;
			_dirty = true;
		}

		public abstract void Refresh();
		//メインループのタブが1つ消えるたびに呼んでやる
		public abstract void Dispose();

		public IPreferenceItem UnderlyingItem {
			get { return _pref; }
		}
	}
	public abstract class DSGDIItem : DSItem {
		protected IStringPreferenceItem _strPref;
		public DSGDIItem(IStringPreferenceItem sp)
			: base(sp) {
			_strPref = sp;
		}
		public IStringPreferenceItem PreferenceItem {
			get { return _strPref; }
		}
	}
	public class DSBrush : DSGDIItem {
		private SmartColor _color;

		public DSBrush(IStringPreferenceItem pref) : base(pref) { }

		public Brush B {
			get {
				if (_dirty) Refresh();
				return _color.B;
			}
		}
		public Color col {
			get {
				if (_dirty) Refresh();
				return _color.col;
			}
		}

		/// <summary>
		/// Set disposes the previous brush, so the next B read builds a brush in the new color.
		/// </summary>
		public override void Refresh() {
			Color val = Color.Empty;
			DrawingUtil.TryParseColor(_strPref.Value, out val);
			_color.Set(val);
			_dirty = false;
		}
		public override void Dispose() {
			_color.Clear();
		}
	}
	public class DSFont : DSGDIItem {
		public const String GenericFontName = "ＭＳ ゴシック";
		private SmartFont _font;

		public DSFont(IStringPreferenceItem pref) : base(pref) { }

		public Font F {
			get {
				if (_dirty) Refresh();
				return _font.F;
			}
		}
		/// <summary>
		/// Returns a copy of the struct that shares the cached Font with this item.
		/// </summary>
		public SmartFont SmartFont {
			get {
				if (_dirty) Refresh();
				return _font;
			}
		}

		/// <summary>
		/// The parsed value holds only name, size and style; Set copies them and disposes the
		/// previously cached Font.
		/// </summary>
		public override void Refresh() {
			SmartFont val = SmartFont.Parse(_strPref.Value);
			_font.Set(val);
			_dirty = false;
		}
		public override void Dispose() {
			_font.Clear();
		}
	}
	public class DSPenStyle : DSGDIItem {
		private BPenStyle _penStyle;
		public DSPenStyle(IStringPreferenceItem pref) : base(pref) { }

		public Color Color {
			get {
				if (_dirty) Refresh();
				return _penStyle.color;
			}
		}
		public int Width {
			get {
				if (_dirty) Refresh();
				return _penStyle.width;
			}
		}
		public Pen P {
			get {
				if (_dirty) Refresh();
				return _penStyle.Pen;
			}
		}

		public override void Refresh() {
			if(_dirty)
				_penStyle.Clear();
			_penStyle = BPenStyle.Parse(_strPref.Value);
			_dirty = false;
		}
		public override void Dispose() {
			_penStyle.Clear();
		}
	}
	public class DSInt : DSItem {
		private int _value;
		private IIntPreferenceItem _intPref;
		public DSInt(IIntPreferenceItem pref) : base(pref) { _intPref = pref; }
		public int V {
			get {
				if (_dirty) Refresh();
				return _intPref.Value;
			}
		}

		public override void Refresh() {
			_value = _intPref.Value;
			_dirty = false;
		}
		public override void Dispose() { }
	}
}
