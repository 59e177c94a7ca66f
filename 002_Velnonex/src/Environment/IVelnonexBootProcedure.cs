using System;
using Poderosa;

namespace Velnonex.Environment {
	/// <summary>
	/// A boot job in two phases: RunBootProcedure starts it (it may go on in the background), and
	/// Join waits for it on the UI thread once all windows are loaded.
	/// </summary>
	public interface IVelnonexBootProcedure {
		void RunBootProcedure(IAdaptable server, IVelnonexLoadingLog log);
		void Join();
	}
}
