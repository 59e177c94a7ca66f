using System;
using System.Collections.Generic;
using Poderosa.Plugins;

namespace Velnonex.Environment {
	/// <summary>
	/// Collects the boot messages; BootProcedureServer shows them in a log viewer when there are any.
	/// </summary>
	public class VelnonexLoadingLog : IVelnonexLoadingLog {
		private IPoderosaWorld _world;
		private List<string> _messages;

		public VelnonexLoadingLog(IPoderosaWorld world) {
			_world = world;
			_messages = new List<string>();
		}

		public void Add(string message) {
			lock(_messages) {
				_messages.Add(message);
			}
		}

		public bool HasError {
			get {
				lock(_messages) {
					return _messages.Count > 0;
				}
			}
		}

		public string[] GetMessagesAsStringArray() {
			lock(_messages) {
				return _messages.ToArray();
			}
		}
	}
}
