using System;

namespace Brarevan.ORT {
	/// <summary>
	/// Names the ORText field that receives the text content of the element.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class ORTextValueFieldNameAttribute : Attribute {
		private string _name;
		public ORTextValueFieldNameAttribute(string name) {
			_name = name;
		}
		public string Name {
			get { return _name; }
		}
	}
}
