using System;

namespace Velnonex.ExternalData {
	/// <summary>
	/// What the external data plugin offers to the daily data download: the downloaded dates, so
	/// that the external data of the same days is brought up to date.
	/// </summary>
	public interface IExternalDataManager {
		void DailyUpdate(int[] dates);
	}
}
