/*
 * Exposes the extension kit parameters declared as parameter children of a kit item, keeps their
 * values in the shared ExtensionKitPreference, and lets expressions and string templates read them
 * by name. An ExtensionKitItemWithParameter loads each of its ExtensionParameter children. Each
 * parameter then remembers that item as its parent and registers itself with the preference store,
 * and its values are read and written through that store. StringBuilderWithExtensionKitItem
 * resolves template parameter names through the same lookup on the item.
 */
using System;
using Brarevan.ORT;
using Velnonex.Values;
using Velnonex.Script;

namespace Velnonex.Environment
{
	/// <summary>
	/// StringBuilderWithParameter の派生クラスで拡張モジュールのパラメータを扱うようにしたもの。
	/// </summary>
	public class StringBuilderWithExtensionKitItem : StringBuilderWithParameter
	{
		ExtensionKitItemWithParameter _kitItem;
		bool _omitValueMode;

		public StringBuilderWithExtensionKitItem (ExtensionKitItemWithParameter item)
			: base()
		{
			_kitItem = item;
		}

		public bool OmitValueMode {
			get { return _omitValueMode; }
			set { _omitValueMode = value; }
		}

		/// <summary>
		/// A name the kit item defines gives the stored value, or an empty string when
		/// OmitValueMode is on; a name the item does not define gives null.
		/// </summary>
		protected override string FindParameter (string name)
		{
			ExtensionParameter p = _kitItem.FindExtensionParameter (name);
			if (p != null) {
				return _omitValueMode ? "" : p.Value;
			}
			return null;
		}
	}


	/// <summary>
	/// A kit item with &lt;parameter id=".." initial=".."/&gt; children. Its parameters are kept in
	/// VelnonexRoot.ExtensionKitPreference under "kitID.itemID.parameterID".
	/// </summary>
	public abstract class ExtensionKitItemWithParameter : ExtensionKitItem, IDynamicPreferenceNode, IParameterProvider
	{
		public ORCollectionMember<ExtensionParameter> parameter = new ORCollectionMember<ExtensionParameter>();

		/// <summary>
		/// This is a linear scan by id. If ids are duplicated, the first match in collection order
		/// wins, and an unknown name returns null.
		/// </summary>
		public ExtensionParameter FindExtensionParameter (string name)
		{
			foreach (ExtensionParameter p in parameter) {
				if (p.id.Value == name)
					return p;
			}
			return null;
		}

		/// <summary>
		/// 式の $name はこの要素のパラメータを引く。
		/// </summary>
		public INamedValue FindParameter (string name)
		{
			return FindExtensionParameter (name);
		}

		/// <summary>
		/// Each parameter records this item as its parent and registers with the preference store,
		/// so a parameter's ParentNode stays null until this runs.
		/// </summary>
		public override void Load ()
		{
			foreach (ExtensionParameter p in parameter)
				p.Load (this);
		}

		public override void Unload ()
		{
			foreach (ExtensionParameter p in parameter)
				p.Unload ();
			VelnonexRoot.ExtensionKitPreference.UnregisterNode (this);
		}

		public string PreferenceID {
			get { return id.Value; }
		}

		public IDynamicPreferenceNode ParentNode {
			get { return Owner; }
		}
	}


	/// <summary>
	/// ExtensionParameter は拡張モジュールのパラメータを
	/// 表すクラスです。値は拡張モジュール用の設定から取れるようになっています。
	/// </summary>
	public class ExtensionParameter : OriginReportableObject, IDynamicPreferenceItem, INamedValue
	{
		#region データメンバと、それを返すプロパティたち

		public ORText id;
		public ORText initial;

		/// <summary>
		/// 初期値を返し
		/// </summary>
		public string DefaultValue {
			get {
				return initial.Value;
			}
		}

		/// <summary>
		/// 入ってる値。
		/// 値つかうんだったらこのプロパティ呼んでほしい。
		/// 必要に応じてセットしてほしい。
		/// </summary>
		public string Value {
			get { /* 値を返す */   return VelnonexRoot.ExtensionKitPreference.InternalGetValue (this); }
			set {
				// The cached number is dropped before the store is updated, so the next GetValue
				// or BT parses the new string.
				_bvalue = null;
				VelnonexRoot.ExtensionKitPreference.InternalSetValue (this, value);
			}
		}

		/// <summary>
		/// 設定上のキー。
		/// </summary>
		public string PreferenceID {
			get { return id.Value; }
		}

		/// <summary>
		/// この環境パラメータの元データであるスキーマ要素の参照を返します。
		/// </summary>
		public IDynamicPreferenceNode ParentNode {
			// Null until Load hands the parameter its kit item.
			get { return _schema; }
		}

		/// <summary>
		/// キーバリューの値（BV）の型
		/// </summary>
		public BT BT {
			get {
				if (_bvalue == null) {
					// When the cache is empty, BT fills it through GetValue; GetValue never reads
					// its context argument, so null is accepted here.
					GetValue (null);
				}
				return _bvalue.BT;
			}
		}

		/// <summary>
		/// この環境パラメータの値を計算し返します。（キーバリューの値（BV）を返す）
		/// </summary>
		public BV GetValue (EvalContext ctx)
		{
			if (_bvalue == null) {
				string val = Value;
				// Any dot in the string selects a double, so "1.5" becomes BDouble 1.5 and "12"
				// becomes BInt 12. A string that the chosen Parse rejects throws and leaves the
				// cache empty.
				if (val.IndexOf ('.') != -1) {
					_bvalue = new BDouble (double.Parse (val));
				}
				else {
					_bvalue = new BInt (int.Parse (val));
				}
			}
			return _bvalue;
		}

		/// <summary>
		/// この環境パラメータの名前を返します。
		/// </summary>
		public string Name {
			get { return id.Value; }
		}

		#endregion

		#region 初期化・終了・値取得
		
		/// <summary>
		/// 拡張モジュールに渡すキーバリューデータを初期化します。
		/// </summary>
		/// <param name="schema">親となるスキーマ要素</param>
		public void Load (ExtensionKitItemWithParameter schema)
		{
			// これの親の記憶
			_schema = schema;
			// 設定への登録
			VelnonexRoot.ExtensionKitPreference.RegisterItem (this);
		}

		public void Unload()
		{
		}
		#endregion
		
		#region 内部データ

		// これの親
		ExtensionKitItemWithParameter _schema;
		// キーバリューの値
		BV _bvalue;

		#endregion
	}
}
