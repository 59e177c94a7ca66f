using System;
using Poderosa.Commands;

namespace Velnonex.Environment {
	/// <summary>
	/// A kit item that opens a view; the toolbar drop-downs run its SessionOpenCommand.
	/// </summary>
	public abstract class ViewSchemaBase : ExtensionKitItemWithParameter {
		public abstract IPoderosaCommand SessionOpenCommand { get; }
	}
}
