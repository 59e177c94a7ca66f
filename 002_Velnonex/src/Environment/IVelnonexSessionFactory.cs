using System;

namespace Velnonex.Environment {
	/// <summary>
	/// Registered at "jp.co.dravavan.tactico.sessionFactory". SessionSerializing restores a saved
	/// session through the factory whose SessionClassName is the saved class name.
	/// </summary>
	public interface IVelnonexSessionFactory {
		string SessionClassName { get; }
		VelnonexSessionBase CreateSession(string arg);
	}
}
