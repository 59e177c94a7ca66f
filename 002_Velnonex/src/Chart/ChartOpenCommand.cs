/*
 * Opens a chart for a schema and stock in one of three ways: always in a new tab, by reusing an
 * open session with the same schema, or by swapping the schema of the session the command targets.
 * The session that ends up showing the chart is kept in ResultSession. CanExecute has side effects
 * that the SameSession path relies on: it records the target's chart session and, when
 * UseTargetSessionStock is set, takes that session's stock. Any exception during execution is
 * reported, shown in a warning box and turned into Failed.
 */
using System;

using Poderosa;
using Poderosa.Sessions;
using Poderosa.Commands;
using Poderosa.Forms;

using Velnonex.Data;
using Velnonex.Environment;
using Velnonex.Chart;

namespace Velnonex.Chart {
	/*
	 * チャートを開くコマンドです。
	 *
	 * */
	public class ChartOpenCommand : IPoderosaCommand {
		public enum OpenStyleT {
			NewTab,		//新しいタブにチャートを開く
			SameSchema,	//同じスキーマのチャートが存在すればそれを拝借、無ければ新しいタブ
			SameSession, //同じチャートセッションに開く
			/// <summary>
			/// Has the same value as NewTab, so the NewTab test in InternalExecute covers both.
			/// </summary>
			AlwaysNewTab = NewTab
		}

		private ChartSchema _schema;
		private bool _useTargetSessionStock;
		private Stock _stock;

		private ChartSessionBase _targetSession;	//コマンド実行対象になったセッション、UIから配線されたもの
		private OpenStyleT _style;

		private ChartSessionBase _resultSession;

		public ChartOpenCommand(ChartSchema sc, Stock stock, OpenStyleT style) {
			_schema = sc;
			_stock = stock;
			_style = style;
		}

		public OpenStyleT OpenStyle {
			get { return _style; }
		}

		//呼び出し方を単純にするために、このプロパティその他の工夫を用意した
		//すなわちCommandTargetが指し示すStockを引っ張ってくることができる
		public bool UseTargetSessionStock {
			get { return _useTargetSessionStock; }
			set { _useTargetSessionStock = value; }
		}
		public Stock CommandTargetStock {
			get { return _stock; }
			set { _stock = value; }
		}
		public ChartSessionBase ResultSession {
			get { return _resultSession; }
		}

		//コマンドが実行されるのはScreenUIThreadしかあり得ない
		public CommandResult InternalExecute(ICommandTarget target, params IAdaptable[] args) {
			try {
				if (_style == OpenStyleT.NewTab) {
					//単純な新規作成
					return OpenNew(target);
				}
				else if (_style == OpenStyleT.SameSchema) {
					//同じスキーマを持つ他のチャートセッションが存在すればpropagate
					//さもなくば新しいチャートセッションを作る
					ChartSessionBase s = FindSession();
					if (s == null)
						return OpenNew(target);
					else {
						// A session that is still loading is left alone and the request is
						// ignored; otherwise the session is brought to the front if needed and
						// switched to this command's stock.
						if (s.ChartDocument.DocumentStatus == VelnonexDocumentStatus.Loading) {
							return CommandResult.Ignored;
						}
						else if (Velnonex.Environment.VelnonexPlugin.Instance.ActivePoderosaWindow.DocumentTabFeature.ActiveDocument != s.IPoderosaDocument)
							VelnonexPlugin.Instance.SessionManager.ActivateDocument(s.IPoderosaDocument, ActivateReason.InternalAction);
						s.SetCurrentStockCommand(_stock);
						this._resultSession = s;
						return CommandResult.Succeeded;
					}
				}
				else {	//OpenStyle.SameSession
					//今っぽいチャートセッションにreplaceする
					if (_targetSession == null && !CanExecute(target))
						return CommandResult.Failed;	//targetSessionが無い、かつCanExecuteでない

					// _targetSession is filled by CanExecute, either in an earlier call or in the
					// check above.
					ChartSessionBase orgtarget = _targetSession;
					if (orgtarget.ChartDocument.DocumentStatus == VelnonexDocumentStatus.Loading) {
						return CommandResult.Ignored;
					}
					else if (orgtarget.GetSourceSchema().IsStaticChart == this._schema.IsStaticChart) {
						orgtarget.ReloadSchema(_schema.FullID, orgtarget.CurrentStock);
						if (VelnonexPlugin.Instance.ActivePoderosaWindow.DocumentTabFeature.ActiveDocument != orgtarget.IPoderosaDocument)
							VelnonexPlugin.Instance.SessionManager.ActivateDocument(orgtarget.IPoderosaDocument, ActivateReason.InternalAction);
						this._resultSession = orgtarget;
						return CommandResult.Succeeded;
					}
					else {
						//スタティックとリアルタイムの切り替えだったら閉じて開く
						return CloseDocAndOpenNewAtPrevPos(orgtarget.IPoderosaDocument);
					}
				}
			}
			catch (Exception ex) {
				RuntimeUtil.SilentReportException(ex);
				BUtil.ShowWarningMessageBox(ex.Message);
				return CommandResult.Failed;
			}
		}

		/// <summary>
		/// Uses the window the target adapts to, falls back to the active window, and lets that
		/// window's view manager pick a view.
		/// </summary>
		private CommandResult OpenNew(ICommandTarget target) {
			IPoderosaMainWindow wnd = (IPoderosaMainWindow)target.GetAdapter(typeof(IPoderosaMainWindow));
			if (wnd == null)
				wnd = VelnonexPlugin.Instance.ActivePoderosaWindow;
			return OpenNewToView(wnd.ViewManager.GetCandidateViewForNewDocument());
		}
		private CommandResult OpenNewToView(IPoderosaView view) {
			ChartSessionBase chart = CreateSession();
			this._resultSession = chart;

			ISessionManager mgr = VelnonexPlugin.Instance.SessionManager;
			mgr.StartNewSession(chart, view);
			mgr.ActivateDocument(chart.IPoderosaDocument, ActivateReason.InternalAction);

			return CommandResult.Succeeded;
		}

		/// <summary>
		/// Replaces the given document's session with a new one at the same position.
		/// </summary>
		private CommandResult CloseDocAndOpenNewAtPrevPos(IPoderosaDocument document) {
			ChartSessionBase chart = CreateSession();
			this._resultSession = chart;
			ISessionManager mgr = VelnonexPlugin.Instance.SessionManager;
			mgr.CloseSessionAndStartNewSessionAtPreviousPosition(chart, document);
			mgr.ActivateDocument(chart.IPoderosaDocument, ActivateReason.InternalAction);
			return CommandResult.Succeeded;
		}

		/// <summary>
		/// The schema's IsStaticChart flag decides which session type is created.
		/// </summary>
		private ChartSessionBase CreateSession() {
			if (this._schema.IsStaticChart) {
				StaticChartSessionCreateParam p = new StaticChartSessionCreateParam(this._schema, this._stock);
				return new StaticChartSession(p);
			}
			else {
				RealTimeChartSessionCreateParam p = new RealTimeChartSessionCreateParam(this._schema, this._stock);
				return new RealTimeChartSession(p);
			}
		}

		public bool CanExecute(ICommandTarget target) {
			ChartViewContentBase ct = ChartCommands.AsViewContent(target);
			if (ct != null) { //ターゲット、ターゲットストックを引っ張ってくる
				_targetSession = ct.ChartSessionBase;
				if (_useTargetSessionStock)
					_stock = _targetSession.CurrentStock;
			}

			// With no stock there is nothing to check, so the command is allowed; otherwise the
			// data provider for the chart kind decides.
			if (_stock == null)
				return true; //ターゲットストックがnullではウソだぜ、とはできない
			if (_schema.IsStaticChart)
				return VelnonexRoot.DateBasedQuoteProvider.CanOpenDailyData(_stock);
			else
				return VelnonexRoot.DataSourceHost.CanOpenRealtimeData(_stock);
		}

		public IAdaptable GetAdapter(Type adapter) {
			return BUtil.DefaultGetAdapter(this, adapter);
		}

		//同じスキーマを持つセッションを捜す
		private ChartSessionBase FindSession() {
			// Returns the first open chart session whose source schema equals this command's
			// schema by ==, or null if there is none.
			foreach (ISession sd in VelnonexPlugin.Instance.SessionManager.AllSessions) {
				ChartSessionBase chart = sd as ChartSessionBase;
				if (chart != null && chart.GetSourceSchema() == this._schema)
					return chart;
			}
			return null;
		}
	}
}
