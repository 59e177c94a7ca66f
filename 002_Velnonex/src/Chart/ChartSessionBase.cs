using System;
using System.Text;
using Poderosa;
using Poderosa.Commands;
using Poderosa.Sessions;

using Velnonex.Data;
using Velnonex.Values;
using Velnonex.Environment;

namespace Velnonex.Chart {
	/// <summary>
	/// チャートのセッション。ドキュメントとビューを持ち、ドキュメントからの通知(データスレッドから
	/// メインスレッドへ)をビューのDocumentEventにつなぐ。派生クラスはコンストラクタでCreateDocument、
	/// Init、InternalSetCurrentStockの順に呼ぶ。
	/// </summary>
	public abstract class ChartSessionBase : VelnonexSessionBase {
		private ChartDocumentBase _document;
		private ChartViewContentBase _view;
		protected string _sourceSchemaName;
		private bool _interlockStock;

		public ChartSessionBase() {
			_icon = VelnonexRoot.CommonIcons.SmallSessions.GetBitmap(0);
		}

		//ドキュメントをスキーマで組み立て、通知をこのセッションに向ける
		protected void CreateDocument(ChartDocumentBase doc, ChartSchema schema) {
			doc.ConstructWithSchema(schema);
			doc.NotifyDelegate = new DataThreadToMainThread(OnDocumentNotify);
		}
		protected void Init(ChartDocumentBase doc, ChartViewContentBase view, string schema_full_id) {
			_document = doc;
			_view = view;
			_sourceSchemaName = schema_full_id;
			InitContent(view, new PoderosaChartDocument(this));
		}
		//スキーマの変更で作り直したドキュメントに切り替える。前のドキュメントは捨てる
		protected void ReplaceDocument(ChartDocumentBase doc) {
			if (_document!=doc)
				_document.Dispose();
			_document = doc;
		}

		public abstract ChartSchema GetSourceSchema();

		public ChartDocumentBase ChartDocument {
			get { return _document; }
		}
		public ChartViewContentBase ChartView {
			get { return _view; }
		}
		public Stock CurrentStock {
			get { return _document.CurrentStock; }
		}
		//オンのセッション同士は、銘柄の指定が連動する
		public bool InterlockStock {
			get { return _interlockStock; }
			set { _interlockStock = value; }
		}

		/// <summary>
		/// 銘柄を切り替えて購読を始める。データがすでにあって購読がその場で終わったときは、ここで通知を処理する。
		/// </summary>
		public virtual CommandResult InternalSetCurrentStock(Stock stock) {
			_view.PrepareStockChange();
			//自由直線は銘柄ごと。別の銘柄の線は消し、保存されたものは購読の完了で読み込まれる
			if (stock!=_document.CurrentStock)
				_document.ClearFreeLineSet();
			_document.SetCurrentStock(stock);
			_view.ResetCodeInputBox(stock);
			RefreshDocumentStatus();
			if (_document.DocumentStatus!=VelnonexDocumentStatus.Loading)
				OnDocumentNotify();
			return CommandResult.Succeeded;
		}

		public CommandResult SetCurrentStockCommand(Stock stock) {
			CommandResult r = InternalSetCurrentStock(stock);
			if (_interlockStock && VelnonexPlugin.Instance!=null) {
				foreach (ISession s in VelnonexPlugin.Instance.SessionManager.AllSessions) {
					ChartSessionBase c = s as ChartSessionBase;
					if (c!=null && c!=this && c.InterlockStock && c.CurrentStock!=stock)
						c.InternalSetCurrentStock(stock);
				}
			}
			return r;
		}

		//同じ銘柄でデータを取り直す
		public void ReloadData() {
			if (CurrentStock!=null)
				InternalSetCurrentStock(CurrentStock);
		}

		public virtual void ReloadSchema(string schema_name, Stock stock) {
		}

		//購読に失敗した。派生クラスはタイトルなどを戻してからこれを呼ぶ
		protected virtual void SubscribeFailed() {
			RefreshDocumentStatus();
		}

		private void OnDocumentNotify() {
			_view.DocumentEvent();
			if (_document.DocumentStatus==VelnonexDocumentStatus.Empty)
				SubscribeFailed();
		}

		//タブの表題を読み直させる
		private void RefreshDocumentStatus() {
			if (SessionHost!=null && VelnonexPlugin.Instance!=null)
				VelnonexPlugin.Instance.SessionManager.RefreshDocumentStatus(IPoderosaDocument);
		}

		/// <summary>
		/// 引数がChartPreferenceUpdateInfoでなければ描画設定だけを読み直す。UpdatedAllSchemaは全チャートに
		/// 関わる変更(分割の反映など)で、データを引き直す。それ以外はそのスキーマのチャートだけが指標を更新する。
		/// </summary>
		public override void ReloadPreference(IAdaptable arg) {
			ChartPreferenceUpdateInfo info = arg==null? null : (ChartPreferenceUpdateInfo)arg.GetAdapter(typeof(ChartPreferenceUpdateInfo));
			ChartDocumentBase doc = _document;
			if (info!=null) {
				if (!info.UpdatedAllSchema && info.Schema!=doc.SourceSchema)
					return;
				if (info.UpdatedAllSchema && doc.DocumentStatus==VelnonexDocumentStatus.Complete) {
					doc.ReloadQuote();
					doc.ValueCache.Clear();
				}
				foreach (RuntimeIndicator ind in doc.Indicators.Indicators)
					ind.ReloadPreference(info, doc.ValueCache, new ArgumentValueFormatter(ind.EvaluatorContext, doc.SourceSchema.ChartUnitName));
				doc.ReloadPreference();
				doc.ResetSectionInfo();
			}
			_view.ReloadPreference();
			_view.ManualResize();
		}

		//復元用の引数 "スキーマのFullID,銘柄コード"
		public override void FormatSessionArgument(StringBuilder bld) {
			bld.Append(_sourceSchemaName).Append(',').Append(CurrentStock==null? "" : CurrentStock.Profile.Code);
		}

		public override void InternalTerminate() {
			base.InternalTerminate();
			_document.Dispose();
		}
	}
}
