namespace Brarevan.ORT {
	/// <summary>
	/// Base of every object the ORReader fills. _location is set when the object's start tag is
	/// read, and stays null for objects made in code.
	/// </summary>
	public class OriginReportableObject {
		public ObjectOrigin _location;
	}
}
