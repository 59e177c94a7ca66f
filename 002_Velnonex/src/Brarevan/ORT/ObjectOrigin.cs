namespace Brarevan.ORT {
	/// <summary>
	/// File and position of the start tag an object was read from.
	/// </summary>
	public class ObjectOrigin {
		private string _fileName;
		private int _line;
		private int _column;

		public ObjectOrigin(string fileName, int line, int column) {
			_fileName = fileName;
			_line = line;
			_column = column;
		}
		public string FileName {
			get { return _fileName; }
		}
		public int Line {
			get { return _line; }
		}
		public int Column {
			get { return _column; }
		}
	}
}
