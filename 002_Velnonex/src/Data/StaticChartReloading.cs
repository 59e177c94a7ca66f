/*
 * Reloads a chart session's document as a real-time subscriber. If any subscriber is still
 * loading, it shows a warning instead; otherwise it prepares the chart view for the stock change
 * first.
 */
using System.Windows.Forms;
using Velnonex.Chart;

//旧インプログレスリロードクラス

namespace Velnonex.Data {
	public class StaticChartReloading {
		private StaticChartSession _session;
		public StaticChartReloading(StaticChartSession session) {
			_session = session;
		}

		public void StartReload() {
			if(VelnonexRoot.DataSubscriberManager.LoadingSubscriberExists) {
				BUtil.ShowWarningMessageBox("ロード中のデータがあるため新規のリロードはできません");
				return;
			}

			_session.ChartView.PrepareStockChange();

			VelnonexRoot.DataSubscriberManager.ReloadSubscriber((IRealTimeDataSubscriber)_session.ChartDocument);
		}

	}
}
