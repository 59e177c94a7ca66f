/*
 * Builds a reflection schema for a class from its public fields and uses it to fill objects of
 * that class from XML, reading element by element as a stream. ORTypeInfo sorts each field into
 * plain ORText values, single child objects or collection members, looking up the child schemas in
 * a shared ORTypeInfoCollection. XmlORReader.Read walks one element: attributes and simple child
 * elements become ORText values via SetValue, and nested elements recurse into Read with the child
 * schema. Errors are raised as IOException carrying file, line and column. ORTextEnumParser maps
 * parsed text to values from a table built with chained Def calls.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Brarevan.ORT {
	/// <summary>
	/// Schema for one target type: every recognised field is in _fields by name, and collection and
	/// child-element fields are also indexed in their own maps to the schema of their element type.
	/// </summary>
	public class ORTypeInfo {
		private Type _targetType;
		private FieldInfo _textValueField;
		private Dictionary<string, FieldInfo> _fields;
		private Dictionary<string, ORTypeInfo> _childElements; 
		private Dictionary<string, ORTypeInfo> _collections;

		/// <summary>
		/// Fields of type ORText are always taken; other fields are taken only when childCollection
		/// is non-null and knows their element or field type, and the rest are silently ignored.
		/// With a null childCollection only ORText fields are recorded. Dictionary.Add throws if
		/// two recorded fields share a name.
		/// </summary>
		public ORTypeInfo(ORTypeInfoCollection childCollection, Type t) {
			_targetType = t;
			_fields = new Dictionary<string, FieldInfo>();
			_childElements = new Dictionary<string, ORTypeInfo>();
			_collections = new Dictionary<string, ORTypeInfo>();

			Type ct = null;
			FieldInfo[] fields = t.GetFields();
			for (int i = 0; i < fields.Length; i++) {
				FieldInfo f = fields[i];
				if (f.FieldType == typeof(ORText)) { //一番最初に判定する
					_fields.Add(f.Name, f); //Collectionの名前、要素の名前のどちらにもヒットしない
				}
				else {
					//プロパティがORCollectionの具象実装（ORT.IORCollectionMemberT<T>）か調べる
					if (childCollection != null) {
						// For a field of a type implementing IORCollectionMemberT<Row>,
						// elementtype is Row; the field becomes a collection only when the
						// collection has a schema for Row.
						Type elementtype = FindCollectionElement(f.FieldType);
						ct = elementtype;
						if (elementtype != null && childCollection.Find(ct) != null) {
							_collections.Add(f.Name, childCollection.Find(ct));
							_fields.Add(f.Name, f);							
						}
						else if (childCollection.Find(f.FieldType) != null) { //古いORCollectionの形式	
							_childElements.Add(f.Name, childCollection.Find(f.FieldType));
							_fields.Add(f.Name, f);
						}

					}
				}
			}
			// TextValueField names the field that receives bare text content; GetField leaves it
			// null if no public field has the attribute's name.
			object[] attrs = t.GetCustomAttributes(typeof(ORTextValueFieldNameAttribute), false);
			if (attrs.Length > 0)
				_textValueField = t.GetField(((ORTextValueFieldNameAttribute)attrs[0]).Name);
		}

		
		/// <summary>
		/// Lookups return null rather than throwing on an unknown name, and the reader relies on
		/// that to choose between collection, child element and plain value.
		/// </summary>
		public FieldInfo FindField(string name) {
			FieldInfo f = null;
			_fields.TryGetValue(name, out f);
			return f;
		}
		public ORTypeInfo FindCollectionField(string name) {
			ORTypeInfo a = null;
			_collections.TryGetValue(name, out a);
			return a;
		}
		public ORTypeInfo FindElementField(string name) {
			ORTypeInfo a = null;
			_childElements.TryGetValue(name, out a);
			return a;
		}

		/// <summary>
		/// Assembly.CreateInstance needs a public parameterless constructor on the target type.
		/// </summary>
		public object CreateInstance() {
			return _targetType.Assembly.CreateInstance(_targetType.FullName); //プロジェクトExeでUserSettingsをDeserializeする関係。TargetTypeのアセンブリで、FullName指定でInstanceを作る。
			
		}

		public Type TargetType {
			get {
				return _targetType;
			}
		}
		public FieldInfo TextValueField {
			get {
				return _textValueField;
			}
		}

		/// <summary>
		/// Returns the type argument of the first IORCollectionMemberT`1 interface found, or null
		/// when the type does not implement the non-generic IORCollectionMember at all.
		/// </summary>
		private static Type FindCollectionElement(Type fieldtype) {
			if (!typeof(IORCollectionMember).IsAssignableFrom(fieldtype))
				return null;

			Type[] types = fieldtype.GetInterfaces();
			Type def = Type.GetType("Brarevan.ORT.IORCollectionMemberT`1");
			for (int i = 0; i < types.Length; i++) {
				Type t = types[i];
				if (t.IsGenericType) {
					if (t.GetGenericTypeDefinition() == def) {
						return t.GetGenericArguments()[0];
					}
				}
			}
			return null;
		}
	}

#region Reader
	//Ut.ORReaderを使うこと Readerクラスは隠蔽している
	public abstract class ORReader {

		/// <summary>
		/// Only used in error messages, so it may be any label for the source.
		/// </summary>
		protected string _filename;
		protected bool _ignoreUnknownElement = false;

		public bool IgnoreUnknownElement {
			get {
				return _ignoreUnknownElement;
			}
			set {
				_ignoreUnknownElement = value;
			}
		}

		/// <summary>
		/// Fills target from the next element of the input using schema; implementations report
		/// positions through CurrentLine and CurrentColumn.
		/// </summary>
		public abstract void Read(ORTypeInfo schema, OriginReportableObject target);
		public abstract void Close();


		protected void ThrowUnexpectedEOF() {
			throw new System.IO.IOException(FormatEOFMessage());
		}
		protected abstract int CurrentLine { get; }
		protected abstract int CurrentColumn { get; }

		protected void ThrowUnexpectedElement(string actual) {
			throw new System.IO.IOException(FormatUnexpectedElementMessage(actual));
		}
		protected void ThrowDuplicatedElement(string actual) {
			throw new System.IO.IOException(FormatDuplicatedElementMessage(actual));
		}
		public string FormatEOFMessage() {
			return string.Format("ファイル{0} 行{1} 列{2} 予期しない終端です", _filename, CurrentLine, CurrentColumn);
		}
		public string FormatUnexpectedElementMessage(string actual) {
			return string.Format("ファイル{0} 行{1} 列{2} 予期しない要素{3}が見つかりました", _filename, CurrentLine, CurrentColumn, actual);
		}
		public string FormatDuplicatedElementMessage(string actual) {
			return string.Format("ファイル{0} 行{1} 列{2} 重複した要素{3}が見つかりました", _filename, CurrentLine, CurrentColumn, actual);
		}
	}

#region XmlORReader
	//註: 他の種類のRaederの場合は分からないが、少なくともXMLの場合はパースがストリーム状なので、途中まで読んだ値を無駄に保持しなくていい
	//トレース情報以外のことを考えると途中まで読んだだけの状態を具体化しないRDの方が効率はいい
	//再利用しないこと
	public class XmlORReader : ORReader {
		private System.Xml.XmlReader _reader;
		private System.Xml.IXmlLineInfo _lineInfo;

		public XmlORReader(string filename, System.IO.TextReader reader) : this(filename, System.Xml.XmlReader.Create(reader)) {
		}
		public XmlORReader(string filename, System.IO.StreamReader reader) : this(filename, System.Xml.XmlReader.Create(reader)) { }
		/// <summary>
		/// Line and column come from IXmlLineInfo; the XmlReader.Create overloads return readers
		/// that implement it.
		/// </summary>
		public XmlORReader(string filename, System.Xml.XmlReader reader) {
			_filename = filename;
			_reader = reader;
			_lineInfo = _reader as System.Xml.IXmlLineInfo;
		}


		public override void Close() {
			_reader.Close();
		}

		protected override int CurrentLine {
			get { return _lineInfo.LineNumber; }
		}
		protected override int CurrentColumn {
			get { return _lineInfo.LinePosition; }
		}

		/// <summary>
		/// On return the reader is positioned just after the element's end tag (or after the empty
		/// element), so a caller can loop straight on to the next sibling.
		/// </summary>
		public override void Read(ORTypeInfo schema, OriginReportableObject target) {
#region スキミング部
			ReadToElement();
			if (_reader.EOF) {
				ThrowUnexpectedEOF();
			}
			// The location is set before any value is stored because SetValue copies
			// target._location into each ORText it creates.
			target._location = new ObjectOrigin(_filename, _lineInfo.LineNumber, _lineInfo.LinePosition);
#endregion

			//属性の処理
			if (_reader.HasAttributes) {
				while (_reader.MoveToNextAttribute()) {
					// Attributes go through the same SetValue path as simple child elements, so an
					// attribute and an element of the same name count as a duplicate.
					SetValue(_reader.LocalName, schema, target, _lineInfo.LineNumber, _lineInfo.LinePosition, _reader.Value);
				}
				// Moves back from the last attribute to the element node so IsEmptyElement and
				// Read below act on the element itself.
				_reader.MoveToElement();
			}

			//EmptyElementは内部に入らない
			if (_reader.IsEmptyElement) {
				_reader.Read();	//EndElementの位置に移動
				return;
			}
			_reader.Read();	//タグの内側に入る
			while (!_reader.EOF && _reader.NodeType != System.Xml.XmlNodeType.EndElement) {

				if (_reader.NodeType == System.Xml.XmlNodeType.Element) {	//ちゃんと見れば判定は簡単だった。。

					//次はTagだ。この要素を前提に解析を続ける
					string name = _reader.LocalName;
					ORTypeInfo ti = null;

					//配列に属する要素は、要素の総数(DataArray)から辿る
					//collectionはchild-elementでもあるが、collectionとして扱いたいので先に判定する
					if ((ti = schema.FindCollectionField(name)) != null) {
						// For <Rows><Row/></Rows>-style layouts no wrapper exists: each element
						// whose name matches a collection field is read as one new member and
						// appended.
						ReadChildCollectionElement(ti, name, schema, target);
					}
					else if ((ti = schema.FindElementField(name)) != null) {
						ReadChildElement(ti, name, schema, target);
					}
					else {   //単なるElement値
						ReadValue(name, schema, target);
					}

				}
				else if (_reader.NodeType == System.Xml.XmlNodeType.Text && schema.TextValueField != null) { //子要素タグがない場合
					// Bare text goes to the TextValueField; without one, text between child
					// elements falls to the branch below and is skipped.
					ReadTextValue(schema.TextValueField.Name, schema, target);
				}
				else {
					_reader.Read();
				}
			}
			// Consumes the EndElement of this element so the caller resumes after it.
			_reader.Read();
		}

		/// <summary>
		/// The collection field must already hold a collection object on target, because the member
		/// is only added to it, never created here.
		/// </summary>
		private void ReadChildCollectionElement(ORTypeInfo childschema, string name, ORTypeInfo schema, OriginReportableObject target) {
			OriginReportableObject child = (OriginReportableObject)childschema.CreateInstance();
			Read(childschema, child);
			IORCollectionMember collection = (IORCollectionMember)schema.FindField(name).GetValue(target);
			collection.Add(child);
		}
		private void ReadChildElement(ORTypeInfo childschema, string name, ORTypeInfo schema, OriginReportableObject target) {
			OriginReportableObject child = (OriginReportableObject)childschema.CreateInstance();
			Read(childschema, child);
			schema.FindField(name).SetValue(target, child);
		}
		/// <summary>
		/// Empty element &lt;a/&gt; stores ""; &lt;a&gt;&lt;/a&gt; yields a null value from
		/// ReadElementValue and stores nothing, so the field stays omitted. Line and column are
		/// those of the first content node.
		/// </summary>
		private void ReadValue(string name, ORTypeInfo schema, OriginReportableObject target) {
			if (_reader.IsEmptyElement) {
				SetValue(name, schema, target, _lineInfo.LineNumber, _lineInfo.LinePosition, "");
			}
			else {
				_reader.Read();	//タグの内側に入る	
				int line = _lineInfo.LineNumber;
				int col = _lineInfo.LinePosition;
				string value = ReadElementValue();
				if (value != null) {
					SetValue(name, schema, target, line, col, value);
				}
			}
			_reader.Read(); //EndElement終わる
		}
		private void ReadToElement() {
			while (!_reader.EOF && _reader.NodeType != System.Xml.XmlNodeType.Element) {
				_reader.Read();
			}
		}
		private void ReadToEndElement() {
			if (!_reader.IsEmptyElement) {
				while (_reader.NodeType != System.Xml.XmlNodeType.EndElement) {
					_reader.Read();
				}
			}
		}

		/// <summary>
		/// Concatenates consecutive Text, CDATA and Whitespace nodes, e.g. "ab" then CDATA "c"
		/// gives "abc"; other nodes such as comments are passed over, and a nested element throws.
		/// </summary>
		private string ReadElementValue() {
			string value = null;
			while (true) {
				switch (_reader.NodeType) {
					case System.Xml.XmlNodeType.Text:
					case System.Xml.XmlNodeType.CDATA:
					case System.Xml.XmlNodeType.Whitespace:
						value = value == null ? _reader.Value : (value + _reader.Value);
						break;
					case System.Xml.XmlNodeType.Element:
						ThrowUnexpectedElement(_reader.LocalName);
						break;
					case System.Xml.XmlNodeType.EndElement:
						return value;
				}
				_reader.Read();
			}
		}

		private void ReadTextValue(string name, ORTypeInfo schema, OriginReportableObject target) {
			int line = _lineInfo.LineNumber;
			int col = _lineInfo.LinePosition;
			string value = _reader.Value;
			if (value != null)
				SetValue(name, schema, target, line, col, value);
			_reader.Read();
		}

		/// <summary>
		/// An unknown name throws unless IgnoreUnknownElement is set, in which case the value is
		/// dropped. A known field is cast to ORText and may be set only once: a second value for it
		/// throws as a duplicate.
		/// </summary>
		private void SetValue(string membername, ORTypeInfo schema, OriginReportableObject target, int line, int col, string value) {
			FieldInfo field = schema.FindField(membername);
			if (field == null) {
				if (!_ignoreUnknownElement) {
					ThrowUnexpectedElement(membername);
				}
			}
			else {
				//ORCollection以外が重複していると重複したか予めわかるので、Readerで制限できる
				ORText t = (ORText)field.GetValue(target);
				if (!t.IsOmitted) {
					ThrowDuplicatedElement(membername);
				}
				else {
					field.SetValue(target, new ORText(field, target._location, line, col, value));
				}
			}
		}
	}
#endregion

#endregion

	/// <summary>
	/// Def calls register text-value pairs in order, so a parser is typically built as new
	/// ORTextEnumParser&lt;T&gt;(name).Def("a", A).Def("b", B).
	/// </summary>
	public class ORTextEnumParser<T> {
		private List<string> _texts;
		private List<T> _values;
		private string _typename;

		public ORTextEnumParser(string typename) {
			_texts = new List<string>();
			_values = new List<T>();
			_typename = typename;
		}

		public ORTextEnumParser<T> Def(string text, T value) {
			_texts.Add(text);
			_values.Add(value);
			return this;
		}

		/// <summary>
		/// Linear search in definition order, so if a text was defined twice the first value wins;
		/// no match throws FormatException using the type name given to the constructor.
		/// </summary>
		public T Parse(ref ORText value) {
			string v = value.ParseMandatoryString();
			for (int i = 0; i < _texts.Count; i++) {
				if (v == _texts[i])
					return _values[i];
			}
			throw new FormatException(ORText.FormatMulformedElementMessage(value, _typename));
		}
		public T Parse(string value) {
			for (int i = 0; i < _texts.Count; i++) {
				if (value == _texts[i])
					return _values[i];
			}
			throw new FormatException(String.Format("{0} is invalid for {1}", value, _typename));
		}
	}

}
