/*
 * Runs one real-time chart: the constructor builds a RealTimeChartDocument at the schema's minute
 * scale, registers it and a RealTimeChartViewContent with the base session, and then sets the
 * stock. Stock changes are refused with a warning while the data source host is disconnected; the
 * caption and code box are then reset. ReloadSchema detaches the stock from the old document,
 * swaps in a new document for the named schema, and subscribes only after the swap. The factory
 * resolves the schema by name and returns null when none is found.
 */
using Poderosa.Util;
using Poderosa.Sessions;
using Poderosa.Commands;

using Velnonex.Data;
using Velnonex.Environment;

namespace Velnonex.Chart {
	public class RealTimeChartSession : ChartSessionBase {
		private RealTimeChartViewContent _content;
		private RealTimeChartDocument _document;

		private int _minuteScale;

		public RealTimeChartSession(RealTimeChartSessionCreateParam p)
			: base() {
			_minuteScale = p.Schema.ChartScale;
			Stock stock = p.Stock;
			//initialize document
			_document = new RealTimeChartDocument(p.Schema.ChartScale);
			ChartSchema schema = p.Schema;
			CreateDocument(_document, schema);
			// AdjustCaption reads _document, so it must run after the new document is assigned.
			AdjustCaption(stock);
			//initialize view content
			_content = new RealTimeChartViewContent(this, _document);
			Init(_document, _content, p.Schema.FullID);
			// _content is created and Init is called first, because the failure path of
			// InternalSetCurrentStock uses _content.
			InternalSetCurrentStock(stock);
		}

		public override CommandResult InternalSetCurrentStock(Stock stock) {
			if (!VelnonexRoot.DataSourceHost.IsConnected) {
				BUtil.ShowWarningMessageBox("サーバに接続していないため銘柄の指定ができません");
				// The caption falls back to the schema description, and the code box is reset to
				// the document's current stock.
				SubscribeFailed();
				return CommandResult.Failed;
			}
			else {
				AdjustCaption(stock);
				return base.InternalSetCurrentStock(stock);
			}
		}

		protected override void SubscribeFailed() {
			AdjustCaption(null);
			_content.ResetCodeInputBox(_document.Stock);
			base.SubscribeFailed();
		}

		public override ChartSchema GetSourceSchema() {
			return VelnonexRoot.SchemaRoot.FindRealTimeChartSchema(_sourceSchemaName);
		}

		public override void ReloadSchema(string schema_name, Stock stock) {
			// Passing null makes the old document unsubscribe its stock before it is replaced.
			_document.SetCurrentStock(null);
			_content.PrepareStockChange();

			ChartSchema new_schema = VelnonexRoot.SchemaRoot.FindRealTimeChartSchema(schema_name);

			_document = new RealTimeChartDocument(new_schema.ChartScale);
			CreateDocument(_document, new_schema);
			AdjustCaption(stock);
			ReplaceDocument(_document);
			
			_document.SetCurrentStock(stock);
		}

		private void AdjustCaption(Stock stock) {
			if(stock == null)
				_caption = _document.SourceSchema.description.ParseMandatoryString();
			else {
				// Example: description "Tick" with stock name "ABC" gives "Tick - ABC".
				_caption = string.Format("{0} - {1}", _document.SourceSchema.description.ParseMandatoryString(), stock.Profile.Name);
			}
		}

		#region Properties
		public RealTimeChartDocument Document {
			get { return _document; }
		}
		public RealTimeChartViewContent ViewContent {
			get { return _content; }
		}

		public override void InternalStart(Poderosa.Sessions.ISessionHost host) {
			base.InternalStart(host);
		}

		public override void InternalTerminate() {
			base.InternalTerminate();
		}
		#endregion
	} //end of class

	//factory
	internal class RealTimeChartSessionFactory : ChartSessionFactoryBase {
		public override string SessionClassName {
			get {
				return typeof(RealTimeChartSession).FullName;
			}
		}

		public override ChartSessionBase CreateChartSession(string schemaname, Stock stock) {
			ChartSchema schema = VelnonexRoot.SchemaRoot.FindRealTimeChartSchema(schemaname);
			if (schema == null)
				return null;

			RealTimeChartSessionCreateParam param = new RealTimeChartSessionCreateParam(schema, stock);
			return new RealTimeChartSession(param);
		}
	}
	
} //end of namespace
