using System.Xml;

namespace Velnonex.ExternalData {
	/// <summary>
	/// Registered at "tactico.externalData.providers" by the plugin that supplies one kind of
	/// external data. The host keeps the records; the provider fetches and (de)serializes them.
	/// </summary>
	public interface IExternalDataProvider {
		ExternalDataKeyType KeyType { get; }
		/// <summary>
		/// Names the app file, the XML elements and the script type of the records.
		/// </summary>
		string ProviderId { get; }
		/// <summary>
		/// The script function is "findRange" + this.
		/// </summary>
		string FunctionPostfix { get; }
		string Description { get; }

		/// <summary>
		/// Called once the host has registered its script type and function.
		/// </summary>
		void InitializeProvider(ExternalDataHostBase host);
		/// <summary>
		/// Appends the records of the dates from fromDate to toDate to the host; fromDate 0 means
		/// from the oldest available.
		/// </summary>
		void FetchData(ExternalDataHostBase host, int fromDate, int toDate);

		void SerializeElement(XmlWriter writer, object value);
		object DeserializeElement(XmlReader reader);
	}
}
