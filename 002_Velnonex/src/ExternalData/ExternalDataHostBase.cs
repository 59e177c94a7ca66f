using System;
using System.IO;
using System.Text;
using System.Xml;

using Velnonex.Values;

namespace Velnonex.ExternalData {
	/// <summary>
	/// Keeps the records of one provider, sorted by date, and saves them to an app file in the
	/// user data folder. The subclass decides the key (date, or date and stock).
	/// </summary>
	public abstract class ExternalDataHostBase {
		protected IExternalDataProvider _provider;
		protected BT _elementType;

		public ExternalDataHostBase(IExternalDataProvider provider) {
			_provider = provider;
			_elementType = new ExternalDataObjectType(provider.ProviderId);
		}

		public IExternalDataProvider Provider {
			get { return _provider; }
		}
		public BT ElementType {
			get { return _elementType; }
		}
		public string Description {
			get { return _provider.Description; }
		}

		public abstract int ElementCount { get; }
		/// <summary>
		/// The latest date held, or null when there is no record.
		/// </summary>
		public abstract BDate LastDataDate { get; }
		/// <summary>
		/// Registers the script type and function, then initializes the provider.
		/// </summary>
		public abstract void Initialize();
		public abstract void DeleteAll();
		/// <summary>
		/// Removes the records of date and later.
		/// </summary>
		public abstract void DeleteAfter(int date);
		public abstract void Sort();
		public abstract void WriteToXmlDocument(TextWriter writer);
		public abstract void ReadFromXmlDocument(TextReader reader);

		public static XmlReader CreateXmlReader(TextReader reader) {
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.IgnoreComments = true;
			settings.IgnoreWhitespace = true;
			settings.IgnoreProcessingInstructions = true;
			return XmlReader.Create(reader, settings);
		}

		private string AppFileName {
			get { return VelnonexRoot.PathInfo.DataHomeDir + "externalData_" + _provider.ProviderId + ".xml"; }
		}

		/// <summary>
		/// A missing file leaves the host empty.
		/// </summary>
		public void LoadFromAppFile() {
			string fn = AppFileName;
			if (!File.Exists(fn)) return;
			using (TextReader reader = new StreamReader(fn, Encoding.Default)) {
				ReadFromXmlDocument(reader);
			}
			Sort();
		}
		public void SaveToAppFile() {
			using (TextWriter writer = new StreamWriter(AppFileName, false, Encoding.Default)) {
				WriteToXmlDocument(writer);
			}
		}

		/// <summary>
		/// Drops everything and fetches the whole history up to tradingDate.
		/// </summary>
		public void ResetAll(int tradingDate) {
			DeleteAll();
			Fetch(0, tradingDate);
		}
		/// <summary>
		/// Fetches the dates from..to again; records of from and later are replaced.
		/// </summary>
		public void DailyUpdate(int from, int to) {
			DeleteAfter(from);
			Fetch(from, to);
		}

		private void Fetch(int from, int to) {
			ExternalDataPlugin.Instance.NotifyLoadStatus(this, string.Format("{0} を取得中...", Description));
			_provider.FetchData(this, from, to);
			Sort();
			SaveToAppFile();
			ExternalDataPlugin.Instance.NotifyLoadStatus(this, string.Format("{0} の取得が完了しました", Description));
		}
	}
}
