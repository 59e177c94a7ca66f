using System;
using Poderosa.Commands;

namespace Velnonex.Environment {
	/// <summary>
	/// A named command category.
	/// </summary>
	public class VelnonexCommandCategory : ICommandCategory {
		private string _name;

		public VelnonexCommandCategory(string name) {
			_name = name;
		}

		public string Name {
			get {
				return _name;
			}
		}
	}
}
