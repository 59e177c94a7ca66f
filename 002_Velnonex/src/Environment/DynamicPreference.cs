/*
 * Keeps user-defined preference items in a tree of nodes, built on demand from each item's parent
 * chain, and stores only values that differ from an item's default. LoadFrom keeps a
 * StructuredText but does not parse it. The first Find, InternalGetValue, InternalSetValue or
 * SaveTo runs LoadMain, which copies matching entries into _changedValues. SaveTo writes the
 * changed values back as nested StructuredText that mirrors the node tree. Items registered after
 * that first access do not pick up stored values until LoadFrom runs again.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Poderosa.MainWindow;
using Poderosa.Preferences;
using Poderosa.Util;

using KeyAction=Poderosa.Commands.KeyAction;
using IOException=System.IO.IOException;
using StringReader=System.IO.StringReader;
using LogType=Poderosa.Util.LogType;
using TypeConverter=System.ComponentModel.TypeConverter;

using Poderosa;
using Brarevan.Collections;
using Velnonex.Resources;
using Velnonex.Connection;
using Velnonex.InternalOperation;
using Velnonex.Usability;

namespace Velnonex.Environment {
	/// <summary>ユーザー定義の設定値定義</summary>
	public class DynamicPreference : PreferenceSupplierImpl, IPreferenceLooseNodeContent {

		/// <summary>
		/// One tree node. value is its key and is null only for the root. childNodes is created on
		/// the first AddChildNode, while items is allocated in the constructor.
		/// </summary>
		public class Node {
			public IDynamicPreferenceNode value;
			public SingleLinkedList<Node> childNodes;
			public SingleLinkedList<IDynamicPreferenceItem> items;
			public Node(IDynamicPreferenceNode v) {
				value = v;
				items = new SingleLinkedList<IDynamicPreferenceItem>();
			}
			public void AddChildNode(Node v) {
				if (childNodes == null)
					childNodes = new SingleLinkedList<Node>();
				childNodes.Add(v);
			}
			public void RemoveItem(IDynamicPreferenceItem item) {
				items.Remove(item);
			}
			public void RemoveNode(Node node) {
				childNodes.Remove(node);
			}

			/// <summary>
			/// A node whose child list was never created counts as having no children.
			/// UnregisterItem and UnregisterNode use this to prune branches upward.
			/// </summary>
			public bool IsEmpty {
				get {
					return (childNodes == null || childNodes.Count == 0) && items.Count == 0;
				}
			}
		}

		private string _folderName;
		private StructuredText _text;
		private bool _loaded;
		
		/// <summary>
		/// _rootNode is a keyless sentinel holding the top-level nodes. _nodes maps every
		/// registered key to its tree node, so lookups by key skip walking the tree.
		/// </summary>
		private Node _rootNode;
		private Dictionary<IDynamicPreferenceNode, Node> _nodes;
		/// <summary>
		/// Holds only values that differ from the item's default; a missing key means the default
		/// applies.
		/// </summary>
		private Dictionary<IDynamicPreferenceItem, string> _changedValues;

		public DynamicPreference(string prefID) : base(prefID) {
			_folderName = prefID;
			Clear();
		}

		public StructuredText UnderlyingData {
			get {
				return _text;
			}
		}
		

		// Poderosa.PreferenceSupplierImp
		public override void InitializePreference(IPreferenceBuilder builder, IPreferenceFolder folder) {
			builder.DefineLooseNode(folder, this, "content");
		}

		/// <summary>
		/// Discards the whole tree and all changed values; _text and _loaded are left as they are.
		/// </summary>
		public void Clear() {
			_changedValues = new Dictionary<IDynamicPreferenceItem, string>();
			_nodes = new Dictionary<IDynamicPreferenceNode, Node>();
			_rootNode = new Node(null);
		}

		public void RegisterItem(IDynamicPreferenceItem item) {
			Node parent;
			if (!_nodes.TryGetValue(item.ParentNode, out parent))
				parent = RegisterNode(item.ParentNode);
			parent.items.Add(item);
		}
		/// <summary>
		/// Creates the node for key and links it under its parent, registering missing ancestors
		/// first. For a chain a.b.c with nothing registered, registering c puts a under the root,
		/// then b under a, then c under b. Dictionary.Add throws on a key already present, so
		/// callers check _nodes first.
		/// </summary>
		private Node RegisterNode(IDynamicPreferenceNode key) {
			Node node = new Node(key);
			if (key.ParentNode == null)
				_rootNode.AddChildNode(node);
			else {
				Node parent;
				if (!_nodes.TryGetValue(key.ParentNode, out parent))
					parent = RegisterNode(key.ParentNode);
				parent.AddChildNode(node);
			}
			_nodes.Add(key, node);
			return node;
		}

		/// <summary>
		/// Drops any changed value for the item and removes it from its parent. If that leaves the
		/// parent empty, the parent is removed and empty ancestors are pruned.
		/// </summary>
		public void UnregisterItem(IDynamicPreferenceItem item) {
			_changedValues.Remove(item);
			Node parent;
			if (_nodes.TryGetValue(item.ParentNode, out parent)) {
				parent.RemoveItem(item);
				if (parent.IsEmpty)
					UnregisterNode(parent);
			}
		}
		public void UnregisterNode(IDynamicPreferenceNode node) {
			Node n;
			if (_nodes.TryGetValue(node, out n))
				UnregisterNode(n);
		}
		/// <summary>
		/// Removes the node from the lookup table and from its parent's child list. It then
		/// recurses upward while the parent is empty, stopping at the root sentinel. The parent
		/// must still be in _nodes, or the indexer throws.
		/// </summary>
		private void UnregisterNode(Node n) {
			_nodes.Remove(n.value);
			IDynamicPreferenceNode parentKey = n.value.ParentNode;
			Node parent = parentKey == null ? _rootNode : _nodes[parentKey];
			parent.RemoveNode(n);
			if (parent.IsEmpty && parent != _rootNode)
				UnregisterNode(parent);
		}


		/// <summary>設定項目もしくはノードへの参照を解決する</summary>
		/// <param name="full_id">設定項目もしくはノードへのID。.区切り</param>
		public IDynamicPreferenceItem Find(string full_id) {
			if (!_loaded)
				LoadMain();
			// A dotted ID such as a.b.c becomes [a, b, c], and FindInternal consumes one element
			// per tree level starting at the root.
			string[] pathelements = full_id.Split('.');
			return FindInternal(_rootNode, 0, pathelements);
		}
		/// <summary>
		/// Trace with [a, b, c]: at the root, a matches a child node; at a, b matches a child. At
		/// b, the last element c is tried against child nodes first, and a node named c gives null
		/// because only items are returned. Otherwise b's items are searched for c. A non-final
		/// element that matches no child node also gives null.
		/// </summary>
		private IDynamicPreferenceItem FindInternal(Node current, int index, string[] elements) {
			string elem = elements[index++];

			if (current.childNodes != null)
				foreach (Node n in current.childNodes) {
					if (n.value.PreferenceID == elem) {
						if (index < elements.Length)
							return FindInternal(n, index, elements);
						else
							return null;
					}
				}

			if (index == elements.Length && current.items != null) {
				foreach (IDynamicPreferenceItem key in current.items)
					if (key.PreferenceID == elem)
						return key;
			}
			return null;
		}


		/// <summary>値を参照する</summary>
		/// <returns>変更されているなら変更後の値。さもなければデフォルトの値</returns>
		public string InternalGetValue(IDynamicPreferenceItem p) {
			if (!_loaded)
				LoadMain();
			string value;
			if (_changedValues.TryGetValue(p, out value))
				return value;
			else
				return p.DefaultValue;
		}

		/// <summary>値を設定する</summary>
		public void InternalSetValue(IDynamicPreferenceItem p, string value) {
			if (!_loaded)
				LoadMain();
			// Setting a value equal to the default removes the entry instead of storing it, so
			// SaveTo writes nothing for it. The comparison is ordinal string equality.
			if (p.DefaultValue == value)
				_changedValues.Remove(p);
			else
				_changedValues[p] = value;
		}


		#region IPreferenceLooseNodeContent
		public IPreferenceLooseNodeContent Clone() {
			return null; //シンプルにするためにCloneは実装しない
		}
		public void Reset() {
			if (_text != null)
				_text.Clear();
			_changedValues.Clear();
		}
		/// <summary>
		/// Keeps a reference to node and marks the data unloaded, so the next access reparses it
		/// against the tree as it stands then.
		/// </summary>
		public void LoadFrom(StructuredText node) {
			_text = node;
			_changedValues.Clear();
			_loaded = false;
		}
		/// <summary>
		/// Forces a load first, since an unloaded object has an empty _changedValues and would
		/// write nothing. It then writes each top-level node; the root itself gets no entry.
		/// </summary>
		public void SaveTo(StructuredText text) {
			if (!_loaded)
				LoadMain();
			if (_rootNode.childNodes != null) {
				foreach (Node n in _rootNode.childNodes) {
					SaveNode(text, n);
				}
			}
		}

		/// <summary>
		/// Builds a section named after the node, recursing into child nodes first, then sets one
		/// entry per changed item. The section is attached only when ChildCount is above zero, so
		/// branches with no changes are left out.
		/// </summary>
		private void SaveNode(StructuredText text, Node node) {
			StructuredText my = new StructuredText(node.value.PreferenceID);
			
			if (node.childNodes != null) {
				foreach (Node c in node.childNodes) {
					SaveNode(my, c);
				}
			}
			string s;
			foreach (IDynamicPreferenceItem i in node.items) {
				if (_changedValues.TryGetValue(i, out s) && s != i.DefaultValue)
					my.Set(i.PreferenceID, s);
			}

			if (my.ChildCount > 0)
				text.AddChild(my);
		}

		#endregion

		/// <summary>
		/// Clears changed values before reading, so entries from an earlier load do not survive.
		/// With no text, every item falls back to its default.
		/// </summary>
		private void LoadMain() {
			_changedValues.Clear();
			if (_text != null)
				LoadNode(_text, _rootNode);

			_loaded = true;
		}

		/// <summary>
		/// Matches child sections to child nodes, and entries to items, by PreferenceID; anything
		/// with no registered counterpart is ignored. Every child that is not a StructuredText is
		/// cast to an Entry.
		/// </summary>
		private void LoadNode(StructuredText text, Node node) {
			foreach (object o in text.Children) {
				if (o is StructuredText) {
					if (node.childNodes != null) {
						StructuredText c = (StructuredText)o;
						Node n = node.childNodes.Find(delegate(Node x) { return x.value.PreferenceID == c.Name;});
						if (n != null)
							LoadNode(c, n);
					}
				}
				else {
					StructuredText.Entry e = (StructuredText.Entry)o;
					IDynamicPreferenceItem i = node.items.Find(delegate(IDynamicPreferenceItem x) { return x.PreferenceID == e.name; });
					if (i != null)
						_changedValues[i] = e.value;
				}
			}
		}

    public Node GetRootNode() {
      return _rootNode;
    }
	}

	internal static class PreferenceUtil {
		public static string FormatFullID(IDynamicPreferenceNode item) {
			StringBuilder buf = new StringBuilder();
			FormatFullID(item, buf);
			return buf.ToString();
		}
		/// <summary>
		/// Writes ancestors first: node c under b under a yields a.b.c, the same dotted form that
		/// Find splits.
		/// </summary>
		public static void FormatFullID(IDynamicPreferenceNode node, StringBuilder buf) {
			IDynamicPreferenceNode parent = node.ParentNode;
			if (parent != null) {
				FormatFullID(parent, buf);
				buf.Append(".");
			}
			buf.Append(node.PreferenceID);
		}
	}
}
