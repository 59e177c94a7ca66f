using System;
using System.Globalization;
using System.Reflection;

namespace Brarevan.ORT {
	public interface IORText {
		string Value { get; }
		bool IsOmitted { get; }
		string LocationString { get; }
		ObjectOrigin ContainerLocation { get; }
		int Line { get; }
		int Column { get; }
	}

	/// <summary>
	/// A text value read from a schema file, with the place it was read from. The default value
	/// is an omitted text; the reader fills the fields it finds.
	/// </summary>
	public struct ORText : IORText {
		private FieldInfo _field;
		private ObjectOrigin _container;
		private int _line;
		private int _column;
		private string _value;

		public ORText(FieldInfo field, ObjectOrigin container, int line, int column, string value) {
			_field = field;
			_container = container;
			_line = line;
			_column = column;
			_value = value;
		}

		public string Value {
			get { return _value; }
		}
		public bool IsOmitted {
			get { return _value == null; }
		}
		public ObjectOrigin ContainerLocation {
			get { return _container; }
		}
		public int Line {
			get { return _line; }
		}
		public int Column {
			get { return _column; }
		}
		/// <summary>
		/// "ファイルX 行L 列C", or "" for a text that was not read from a file.
		/// </summary>
		public string LocationString {
			get { return _container == null ? "" : string.Format("ファイル{0} 行{1} 列{2}", _container.FileName, _line, _column); }
		}
		private string Name {
			get { return _field == null ? "" : _field.Name; }
		}

		public void SetValue(string value) {
			_value = value;
		}

		public string ParseMandatoryString() {
			if (IsOmitted)
				throw new FormatException("必須の値が指定されていません");
			return _value;
		}
		public string ParseOptionalString(string def) {
			return IsOmitted ? def : _value;
		}
		public int ParseMandatoryInt() {
			int v;
			if (!int.TryParse(ParseMandatoryString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
				throw new FormatException(FormatMulformedElementMessage(this, "整数"));
			return v;
		}
		public int ParseOptionalInt(int def) {
			return IsOmitted ? def : ParseMandatoryInt();
		}
		public long ParseOptionalLong(long def) {
			if (IsOmitted)
				return def;
			long v;
			if (!long.TryParse(_value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
				throw new FormatException(FormatMulformedElementMessage(this, "整数"));
			return v;
		}
		public bool ParseOptionalBool(bool def) {
			if (IsOmitted)
				return def;
			bool v;
			if (!bool.TryParse(_value, out v))
				throw new FormatException(FormatMulformedElementMessage(this, "true/false"));
			return v;
		}

		public static string FormatMulformedElementMessage(ORText text, string typeName) {
			return string.Format("{0} {1}の値 {2} は{3}として不正です", text.LocationString, text.Name, text.Value, typeName);
		}
	}
}
