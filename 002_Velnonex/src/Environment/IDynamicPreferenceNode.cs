using System;

namespace Velnonex.Environment {
	/// <summary>
	/// A node of the dynamic preference tree. A node whose ParentNode is null hangs from the root.
	/// </summary>
	public interface IDynamicPreferenceNode {
		string PreferenceID { get; }
		IDynamicPreferenceNode ParentNode { get; }
	}
}
