using Velnonex.Data;

namespace Velnonex.ExternalData {
	/// <summary>
	/// What a provider of date-and-stock keyed data calls to hand over its records.
	/// </summary>
	public interface IDateAndStockBasedExternalDataHost {
		void AppendElement(int date, Stock stock, object value);
	}
}
