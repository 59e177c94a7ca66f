using System;

namespace Velnonex.Environment {
	/// <summary>
	/// The boot error log. Add may be called from any thread.
	/// </summary>
	public interface IVelnonexLoadingLog {
		void Add(string message);
	}
}
