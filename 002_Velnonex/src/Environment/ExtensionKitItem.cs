using System;
using Brarevan.ORT;

namespace Velnonex.Environment {
	/// <summary>
	/// An element of an extension kit file that has an id. Its full ID is "kitID.id".
	/// </summary>
	public abstract class ExtensionKitItem : OriginReportableObject {
		public ORText id, description;

		private ExtensionKit _owner;

		public ExtensionKit Owner {
			get {
				return _owner;
			}
		}
		public void SetOwner(ExtensionKit owner) {
			_owner = owner;
		}

		public string FullID {
			get {
				string local = id.ParseMandatoryString();
				return (_owner==null || _owner.id.IsOmitted)? local : _owner.id.Value + "." + local;
			}
		}

		/// <summary>
		/// Called by ExtensionKit.Load after the whole file has been read; throws when the item is
		/// not usable.
		/// </summary>
		public virtual void Load() {
		}
		public virtual void Unload() {
		}
	}
}
