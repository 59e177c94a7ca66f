/*
 * Represents one realtime rate board session: it reads the initial pairs from preferences, builds
 * the document and view, and starts the realtime subscription. Changing pairs always runs
 * terminate, rebuild view, then resubscribe. Termination removes the document from the data
 * subscriber manager.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;

using Poderosa;
using Poderosa.Forms;
using Poderosa.Sessions;
using Poderosa.View;

using Velnonex.Chart;
using Velnonex.Data;
using Velnonex.Environment;
using Velnonex.Forms;

namespace Velnonex.FigureBoard {

	internal class FXFigureBoardSession : VelnonexSessionBase {
		private FXFigureBoardViewContent _fxfbContent;
		private FXFigureBoardDocument _fxfbDocument;

		public FXFigureBoardSession() {
			_icon = VelnonexRoot.CommonIcons.SmallSessions.GetBitmap(0);

			//preferenceから初期通貨を取得
			string[] items = FXFigureBoardPlugin.Instance.Preferences.FXFBStockList.Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries);
			List<Stock> stocks = new List<Stock>();
			foreach (string item in items) {
				if (item.Length > 0) {
					Stock s = VelnonexRoot.GlobalStockCollection.FindExact(item).Primary;
					stocks.Add(s);
				}
			}

			// Both the document and the view must exist before SetCurrentStocks, which drives each
			// of them.
			_fxfbDocument = new FXFigureBoardDocument(this);
			_fxfbContent = new FXFigureBoardViewContent(this);
			Create();
			InitContent(_fxfbContent, new PoderosaChartDocument(this));
			SetCurrentStocks(stocks);	//realtimeを起動する
		}

		public override void FormatSessionArgument(StringBuilder bld) {
		}

		public FXFigureBoardDocument Document {
			get {
				return _fxfbDocument;
			}
		}
		public FXFigureBoardViewContent ViewContent {
			get {
				return _fxfbContent;
			}
		}

		public override void InternalTerminate() {
			base.InternalTerminate();
			VelnonexRoot.DataSubscriberManager.RemoveRealTimeSubscriber(_fxfbDocument);
			_fxfbDocument.Dispose();
		}

		private void Create() {
			_caption = "リアルタイムレート";
		}

		public override void ReloadPreference(IAdaptable arg) {
			ChartPreferenceUpdateInfo info = (ChartPreferenceUpdateInfo)arg.GetAdapter(typeof(ChartPreferenceUpdateInfo));
			// Only reloads when the update carries chart preference info flagged as covering all
			// indicators.
			if (info==null || !info.UpdatedAllIndicators)
				return;

			_fxfbContent.ReloadPreference();
		}

		public void SetCurrentStocks(List<Stock> stocks) {
			// The old subscription is dropped before the view is rebuilt for the new pairs, and
			// the new subscription starts only once that view exists.
			_fxfbDocument.TerminateSubscribe();
			_fxfbContent.CreateUI(stocks);
			_fxfbDocument.StartSubscribe(stocks);
		}



	}
}
