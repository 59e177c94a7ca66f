using System;

namespace Velnonex.Environment {
	/// <summary>
	/// Loading state of a document.
	/// </summary>
	public enum VelnonexDocumentStatus {
		Empty,
		NotStarted,
		Loading,
		Ready,
		Available,
		Complete
	}
}
