/*
 * Holds a preference item's fixed ID, parent node and default value. Value reads and writes
 * through the global ExtensionKitPreference, so reads return the default until a different value
 * is set, and setting the default clears the stored override.
 */
using System;
using Velnonex;

namespace Velnonex.Environment {
	public class DynamicPreferenceItemImpl : IDynamicPreferenceItem {
		private string _id;
		private IDynamicPreferenceNode _parent;
		private string _defaultValue;

		public DynamicPreferenceItemImpl(IDynamicPreferenceNode parent, string id, string defaultValue) {
			_parent = parent;
			_id = id;
			_defaultValue = defaultValue;
		}

		public string DefaultValue {
			get {
				return _defaultValue;
			}
		}

		public string Value {
			get {
				return VelnonexRoot.ExtensionKitPreference.InternalGetValue(this);
			}
			set {
				VelnonexRoot.ExtensionKitPreference.InternalSetValue(this, value);
			}
		}

		#region IDynamicPreferenceNode

		public string PreferenceID {
			get {
				return _id;
			}
		}

		public IDynamicPreferenceNode ParentNode {
			get {
				return _parent;
			}
		}
		#endregion
	}
}
