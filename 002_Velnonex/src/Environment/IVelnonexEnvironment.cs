using System;

namespace Velnonex.Environment {
	/// <summary>
	/// What other plugins see of the core plugin, through FindPlugin("jp.co.dravavan.tactico", typeof(IVelnonexEnvironment)).
	/// </summary>
	public interface IVelnonexEnvironment {
		string DataHomeDir { get; }
		string AppHomeDir { get; }
		IVelnonexLoadingLog LoadingLog { get; }
	}
}
