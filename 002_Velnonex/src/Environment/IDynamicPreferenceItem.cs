using System;

namespace Velnonex.Environment {
	/// <summary>
	/// A leaf value kept in DynamicPreference; only values that differ from DefaultValue are saved.
	/// </summary>
	public interface IDynamicPreferenceItem : IDynamicPreferenceNode {
		string DefaultValue { get; }
		string Value { get; set; }
	}
}
