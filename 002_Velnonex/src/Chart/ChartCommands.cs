/*
 * Builds the chart-related commands, registers them with the Poderosa command manager and holds
 * the handler and enable check for each. Register wraps each handler in a GeneralCommandImpl with
 * an ID, a label, a category, an execute delegate and usually a can-execute delegate, and stores
 * it in a public field. Most handlers and checks start from AsViewContent, which resolves a
 * command target to the chart view, either directly or through the main window's active document
 * and its owning session. Several handlers use that view without a null check, so they depend on
 * their can-execute delegate having already found a chart. Early exits are reported as
 * Failed_NotApplicable, Failed or Cancelled instead of throwing.
 */
using System;
using System.Windows.Forms;

using Velnonex.Data;
using Velnonex.DataSource;
using poderosa=Poderosa;
using plugin=Poderosa.Plugins;
using session=Poderosa.Sessions;
using forms=Poderosa.Forms;
using commands=Poderosa.Commands;
using velnonex=Velnonex.Environment;
using Velnonex.Ordering;
using Velnonex.Forms;
using Velnonex.Values;
using Velnonex.Screening;
using Velnonex.HistoryDB;
using Velnonex.Bookmark;

namespace Velnonex.Chart
{
	public class ChartCommands {

		/// <summary>
		/// Category created in Register and shared by the chart-settings commands; dialog-style
		/// commands go to the manager's own Dialogs category instead.
		/// </summary>
		private velnonex.VelnonexCommandCategory _chartCategory;

		/// <summary>
		/// Public command fields are assigned only inside Register, so each one stays null until
		/// Register has run.
		/// </summary>
		public commands.IGeneralCommand showTechinalIndicatorsDialog;
		public commands.IGeneralCommand showPointAndFigure;
		public commands.IGeneralCommand showNewOrderDialog;
		public commands.IGeneralCommand selectPrimaryMarket;
		public commands.IGeneralCommand selectSecondaryMarket;
		public commands.IGeneralCommand clearFreeLine;
		public commands.IGeneralCommand toggleIndicatorToolTip;
		public commands.IGeneralCommand toggleLockIndicatorFigures;
		public commands.IGeneralCommand toggleVisibleIndicatorFigure;
		public commands.IGeneralCommand toggleInterlockStock;
		public commands.IGeneralCommand showNewsSettingsDialog;
		public commands.IGeneralCommand refreshNews;
		public commands.IGeneralCommand toggleReflectSplit;
		public commands.IGeneralCommand showAllTickData;
		public commands.IGeneralCommand addToBookmark;
		public commands.IGeneralCommand reloadDailyDataBasedSessions;
		public commands.IGeneralCommand reloadStaticChart;
		public commands.IGeneralCommand printPreview;
		public commands.IGeneralCommand printDirect;

		public void Register(commands.ICommandManager cm) {
			commands.ICommandCategory dialogCategory = cm.CommandCategories.Dialogs;
			_chartCategory = new velnonex.VelnonexCommandCategory("チャート設定");

			// One delegate instance is shared by every command that only needs a chart view to be
			// resolvable from the target.
			commands.CanExecuteDelegate canExecuteChart = new commands.CanExecuteDelegate(IsChartAvailable);

			showTechinalIndicatorsDialog =	new commands.GeneralCommandImpl("cyritia.chart.showTechinalIndicatorDialog", "テクニカル指標設定ダイアログ表示", dialogCategory,
				new commands.ExecuteDelegate(ShowTechnicalIndicatorsDialog), canExecuteChart);

			showPointAndFigure =	new commands.GeneralCommandImpl("cyritia.chart.showPointAndFigure", "ポイント＆フィギュア", dialogCategory,
				new commands.ExecuteDelegate(ShowPointAndFigureDialog), canExecuteChart);

			// Ordering is enabled through CanOrder(target), which also needs a live data-source
			// connection, not just a chart.
			showNewOrderDialog =	new commands.GeneralCommandImpl("cyritia.chart.showNewOrderDialog", "発注ダイアログ表示", dialogCategory, new commands.ExecuteDelegate(ShowNewOrderDialog), new commands.CanExecuteDelegate(CanOrder));

			selectPrimaryMarket =	new commands.GeneralCommandImpl("cyritia.chart.selectMarket.primary", "主市場", _chartCategory, new commands.ExecuteDelegate(SelectPrimaryMarket), new commands.CanExecuteDelegate(NotIndices));
			// Unlike the primary market, the secondary market can be absent, so this command is
			// enabled only when the current stock's profile has a Secondary.
			selectSecondaryMarket =	new commands.GeneralCommandImpl("cyritia.chart.selectMarket.secondary", "副市場", _chartCategory, new commands.ExecuteDelegate(SelectSecondaryMarket), new commands.CanExecuteDelegate(SecondaryMarketExists));
			clearFreeLine = new commands.GeneralCommandImpl("cyritia.chart.clearFreeLine", "自由直線のクリア", _chartCategory, new commands.ExecuteDelegate(ClearFreeLine), canExecuteChart);
			toggleReflectSplit = new commands.GeneralCommandImpl("cyritia.chart.toggleReflectSplit", "分割の反映切り替え", _chartCategory, new commands.ExecuteDelegate(ToggleReflectSplit), new commands.CanExecuteDelegate(IsSplitCommandEnabled));
			showAllTickData = new commands.GeneralCommandImpl("cyritia.chart.showAllTickData", "全歩み値の表示", dialogCategory, new commands.ExecuteDelegate(ShowAllTickDataDialog), canExecuteChart);
			addToBookmark = new commands.GeneralCommandImpl("cyritia.chart.addToBookmark", "ブックマークへ追加", dialogCategory, new commands.ExecuteDelegate(AddToBookmark), canExecuteChart);
			// Placed in the File category, and it acts on every static chart session rather than
			// on the target's chart.
			reloadDailyDataBasedSessions = new commands.GeneralCommandImpl("cyritia.chart.reloadDailyDataBasedSessions", "日足データリロード", cm.CommandCategories.File, new commands.ExecuteDelegate(ReloadDailyDataBasedSessions), null);
			reloadStaticChart = new commands.GeneralCommandImpl("cyritia.chart.reloadStaticChart", "リロード", _chartCategory, new commands.ExecuteDelegate(ReloadStaticChart), canExecuteChart);
			toggleIndicatorToolTip = new commands.GeneralCommandImpl("cyritia.chart.toggleIndicatorToolTip", "カーソル位置の指標編集ツールチップ表示切り替え", _chartCategory, new commands.ExecuteDelegate(ToggleIndicatorToolTip), canExecuteChart);
			toggleLockIndicatorFigures = new commands.GeneralCommandImpl("cyritia.chart.toggleLockIndicatorFigures", "指標の数値表示をロック", _chartCategory, new commands.ExecuteDelegate(ToggleLockIndicatorFigures), canExecuteChart);
			toggleVisibleIndicatorFigure = new commands.GeneralCommandImpl("cyritia.chart.toggleVisibleIndicatorFigure", "指標リスト表示", _chartCategory, new commands.ExecuteDelegate(ToggleVisibleIndicatorFigure), canExecuteChart);
			toggleInterlockStock = new commands.GeneralCommandImpl("cyritia.chart.toggleInterlockStock", "銘柄指定を連動", _chartCategory, new commands.ExecuteDelegate(ToggleInterlockStock), canExecuteChart);
			showNewsSettingsDialog = new commands.GeneralCommandImpl("cyritia.chart.showNewsSettingsDialog", "ニュース設定", _chartCategory, new commands.ExecuteDelegate(ShowNewsSettingsDialog), canExecuteChart);
			refreshNews = new commands.GeneralCommandImpl("cyritia.chart.refreshNews", "ニュース更新のためリフレッシュ", _chartCategory, new commands.ExecuteDelegate(RefreshNews), null);
			printPreview = new commands.GeneralCommandImpl("cyritia.chart.printPreview", "印刷プレビュー", _chartCategory, new commands.ExecuteDelegate(PrintPreview), canExecuteChart);
			printDirect = new commands.GeneralCommandImpl("cyritia.chart.print", "印刷", _chartCategory, new commands.ExecuteDelegate(PrintDirect), canExecuteChart);

			// Only the commands passed to cm.Register here are handed to the command manager; the
			// others exist only as fields.
			cm.Register(showTechinalIndicatorsDialog);
			cm.Register(showNewOrderDialog);
			cm.Register(selectPrimaryMarket);
			cm.Register(selectSecondaryMarket);
			cm.Register(clearFreeLine);
			cm.Register(toggleReflectSplit);
			cm.Register(addToBookmark);
			cm.Register(reloadDailyDataBasedSessions);
			cm.Register(toggleIndicatorToolTip);
			cm.Register(toggleLockIndicatorFigures);
			cm.Register(toggleVisibleIndicatorFigure);
			cm.Register(toggleInterlockStock);
			cm.Register(showNewsSettingsDialog);
			cm.Register(printPreview);
			cm.Register(printDirect);
		}


		/// <summary>
		/// Enable check shared through canExecuteChart: true exactly when AsViewContent finds a
		/// chart view for the target.
		/// </summary>
		public static bool IsChartAvailable(commands.ICommandTarget target) {
			return AsViewContent(target)!=null;
		}


		/// <summary>
		/// Resolves in two steps: first asks the target itself for a ChartViewContentBase adapter;
		/// if that fails, asks it for the main window, takes the active document tab and asks that
		/// document's owner session for a ChartSessionBase. A null target, no active document or a
		/// non-chart session all give null.
		/// </summary>
		public static ChartViewContentBase AsViewContent(commands.ICommandTarget target) {
			if(target!=null) {
				ChartViewContentBase viewcon = (ChartViewContentBase)target.GetAdapter(typeof(ChartViewContentBase));
				if(viewcon!=null)
					return viewcon;
				forms.IPoderosaMainWindow window = (forms.IPoderosaMainWindow)target.GetAdapter(typeof(forms.IPoderosaMainWindow));
				if(window!=null) {
					poderosa.Sessions.IPoderosaDocument doc = window.DocumentTabFeature.ActiveDocument;
					if(doc!=null) {
						ChartSessionBase session = (ChartSessionBase)doc.OwnerSession.GetAdapter(typeof(ChartSessionBase));
						if(session!=null)
							return session.ChartView;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null both when no chart is found and when the chart is not a real-time one.
		/// </summary>
		public static RealTimeChartViewContent AsRealTimeViewContent(commands.ICommandTarget target) {
			ChartViewContentBase view = AsViewContent(target);
			return view as RealTimeChartViewContent;
		}

		private static commands.CommandResult ShowTechnicalIndicatorsDialog(commands.ICommandTarget target) {
			ChartViewContentBase viewcon = AsViewContent(target);
			if(viewcon==null)
				return commands.CommandResult.Failed_NotApplicable;

			// The editor gets the session's source schema together with the fixed editor settings;
			// the using block disposes the modal dialog once it closes.
			using(MultipleIndicatorEditor dlg = new MultipleIndicatorEditor(viewcon.ChartSessionBase.GetSourceSchema(),VelnonexRoot.FixedPreferences.Chart.MultipleIndicatorEditorSettings)){
				dlg.ShowDialog();
			}
			return commands.CommandResult.Succeeded;
		}


		private static commands.CommandResult ShowPointAndFigureDialog(commands.ICommandTarget target) {
			ChartViewContentBase view = AsViewContent(target);
			if(view==null)
				return commands.CommandResult.Failed_NotApplicable;
			ChartDocumentBase document = view.ChartSessionBase.ChartDocument;
			// Point and figure is built only from a fully loaded document; a document still
			// loading returns NotApplicable with no message.
			if(document.DocumentStatus != velnonex.VelnonexDocumentStatus.Complete)
				return commands.CommandResult.Failed_NotApplicable;
			Stock stock = document.Stock;
			Quote quote = document.SourceQuote;
			// At least two bars are required; a quote with 0 or 1 entries ends the command
			// quietly.
			if(quote.Count<=1)
				return commands.CommandResult.Failed_NotApplicable;
			// Point and figure needs a 1-unit quote. For example, a 5-unit quote (Scale 5) shows
			// the warning with 5 and the unit name, then switches to IndicatorEvalQuote and still
			// opens the dialog.
			if(quote.Scale!=1) {
				BUtil.ShowWarningMessageBox(String.Format("{0}{1}足をもとにしたポイント＆フィギュアは表示できません。\n1{2}足で代用します。",quote.Scale,quote.UnitAsString,quote.UnitAsString));
				quote = document.IndicatorEvalQuote;
			}
			using(Velnonex.PointFigure.PointAndFigureDialog pnf = new Velnonex.PointFigure.PointAndFigureDialog(stock,quote)) {
				pnf.ShowDialog();
			}
			return commands.CommandResult.Succeeded;
		}

		private static commands.CommandResult ShowNewOrderDialog(commands.ICommandTarget target) {
			ChartViewContentBase view = AsViewContent(target);
			// View is not checked for null here; CanOrder has already required a stock from the
			// target before this command can run.
			Stock s = view.ChartSessionBase.CurrentStock;
			NewPositionSimpleOrderItem item = new NewPositionSimpleOrderItem();
			LinearTranslator pt = view.ChartDrawing.ChartScaleInfo.PriceTranslator;
			// Presets the order price from where the context menu was opened: the price translator
			// maps the mouse Y back to a price and the cast truncates, so 1234.7 becomes 1234.
			// Without a translator the price is -1.
			item.price = pt!=null? (int)pt.Inverse(view.LastContextMenuMousePosition.Y) : -1;

			OrderFormParameter param = OrderFormParameter.ForNewPosition(s.Profile,item);
			return OrderingPlugin.Instance.Commands.OpenOrderFormCommand(target,param);
		}

		private static commands.CommandResult SelectPrimaryMarket(commands.ICommandTarget target) {
			ChartViewContentBase view = AsViewContent(target);
			// If the current stock already is the primary market listing, nothing changes and the
			// result is NotApplicable.
			Stock primary = view.ChartSessionBase.CurrentStock.Profile.Primary;
			if(primary==view.ChartSessionBase.CurrentStock)
				return commands.CommandResult.Failed_NotApplicable;
			view.ChartSessionBase.SetCurrentStockCommand(primary);
			return commands.CommandResult.Succeeded;
		}

		private static commands.CommandResult SelectSecondaryMarket(commands.ICommandTarget target) {
			ChartViewContentBase view = AsViewContent(target);
			Stock s = view.ChartSessionBase.CurrentStock.Profile.Secondary;
			// Checked again here even though SecondaryMarketExists guards the command; a missing
			// secondary returns Failed, while already being on it returns NotApplicable.
			if(s==null)
				return commands.CommandResult.Failed;
			if(s==view.ChartSessionBase.CurrentStock)
				return commands.CommandResult.Failed_NotApplicable;
			view.ChartSessionBase.SetCurrentStockCommand(s);
			return commands.CommandResult.Succeeded;
		}

		private static bool SecondaryMarketExists(commands.ICommandTarget target) {
			ChartViewContentBase view = AsViewContent(target);
			if(view==null)
				return false;
			Stock s = view.ChartSessionBase.CurrentStock;

			// False when no view, no current stock or no secondary market is found.
			return s!=null && s.Profile.Secondary!=null;
		}


		private static commands.CommandResult ClearFreeLine(commands.ICommandTarget target) {
			ChartViewContentBase view = AsViewContent(target);
			// Clears the document's free lines first, then serializes the now-empty set through
			// the view, then repaints if the view is currently hosted in a control.
			view.ChartSessionBase.ChartDocument.ClearFreeLineSet();
			view.SerializeFreeLine(view.ChartSessionBase.ChartDocument.FreeLineSet);
			if(view.ContainerControl!=null)
				view.ContainerControl.Invalidate();
			return commands.CommandResult.Succeeded;
		}

		private static commands.CommandResult ToggleReflectSplit(commands.ICommandTarget target) {
			SplitReflection r = VelnonexRoot.FixedPreferences.Chart.ReflectSplit;
			// Two-state toggle: None becomes Both, and any other value, including Both, becomes
			// None.
			VelnonexRoot.FixedPreferences.Chart.ReflectSplit = (r==SplitReflection.None)? SplitReflection.Both : SplitReflection.None;

			// A split setting changes every price series, so all schemas, parameters and
			// indicators are marked updated and reloaded through the shared ReloadPreference
			// command with a null target.
			ChartPreferenceUpdateInfo info = new ChartPreferenceUpdateInfo();
			info.UpdatedAllSchema = true;
			info.UpdatedParameters = true;
			info.UpdatedAllIndicators = true;

			return velnonex.VelnonexPlugin.Instance.Commands.ReloadPreference.InternalExecute(null, info);
		}

		
		private static commands.CommandResult ShowAllTickDataDialog(commands.ICommandTarget target) {
			// Uses the stock of the target's chart rather than any selection; Failed when there is
			// no chart or no intraday trade data for it.
			Stock s = AsStock(target);
			if(s==null)
				return commands.CommandResult.Failed;
		
			IntraDayTrade tick = VelnonexRoot.IntraDayTradeProvider.Lookup(s);
			if(tick==null)
				return commands.CommandResult.Failed;

			// Shown modeless with Show, not ShowDialog, so the form is not disposed here and stays
			// open alongside the chart; its style is adjusted against the active Poderosa window.
			AllTickListForm dlg = new AllTickListForm(s,tick.TimeAndSales);
			FormUtil.AdjustStyleForModelessSizableDialog(dlg,velnonex.VelnonexPlugin.Instance.ActivePoderosaWindow.AsForm());
			dlg.FormBorderStyle = FormBorderStyle.SizableToolWindow;
			dlg.Show();
			return commands.CommandResult.Succeeded;
		}

		private static commands.CommandResult AddToBookmark(commands.ICommandTarget target) {
			Stock s = AsStock(target);
			if(s==null)
				return commands.CommandResult.Failed;
			using(SelectBookmarkFolderDialog dlg = new SelectBookmarkFolderDialog()) {
				if(dlg.ShowDialog()==DialogResult.OK) {
					BookmarkFolder folder = dlg.ResultFolder;
					// Duplicate check within the chosen folder only: any StockBookmark whose Value
					// equals s with == stops the command with a warning and Failed, before
					// anything is added.
					foreach(IBookmarkItem item in folder.Items) {
						StockBookmark sb = item as StockBookmark;
						if(sb!=null && sb.Value==s) {
							BUtil.ShowWarningMessageBox("既に同じ銘柄が追加されています");
							return commands.CommandResult.Failed;
						}
					}
					// AssureLateBind runs before the item is added; the folder is then refreshed
					// for listeners and the core preferences are flushed so the new bookmark is
					// written out.
					VelnonexRoot.Bookmark.AssureLateBind();
					folder.AddItem(new StockBookmark(s));
					VelnonexRoot.Bookmark.FireEvent.RefreshFolder(folder);
					plugin.ICoreServices cs = (plugin.ICoreServices)velnonex.VelnonexPlugin.Instance.PoderosaWorld.GetAdapter(typeof(plugin.ICoreServices));
					cs.Preferences.Flush();
					return commands.CommandResult.Succeeded;
				}
				else
					return commands.CommandResult.Cancelled;
			}
		}

		private static commands.CommandResult ReloadDailyDataBasedSessions(commands.ICommandTarget target) {
			// Both caches are cleared before the loop, so every StaticChartSession calls
			// ReloadData only after the cached data is gone. Sessions of other types are skipped.
			ScreeningPlugin.Instance.DailyDataCache.Clear();
			VelnonexRoot.DateBasedQuoteProvider.ClearAll();

			foreach(session.ISession ts in velnonex.VelnonexPlugin.Instance.SessionManager.AllSessions) {
				StaticChartSession sts = ts as StaticChartSession;
				if(sts!=null)
					sts.ReloadData();
			}
			return commands.CommandResult.Succeeded;
		}

		private static commands.CommandResult ReloadStaticChart(commands.ICommandTarget target) {
			ChartViewContentBase view = AsViewContent(target);
			// Expects the document to be a StaticChartDocument and the session a
			// StaticChartSession; a document that is not Complete makes the command fail.
			StaticChartDocument doc = view.ChartSessionBase.ChartDocument as StaticChartDocument;
			if(doc.DocumentStatus != velnonex.VelnonexDocumentStatus.Complete)
				return commands.CommandResult.Failed;

			StaticChartReloading reloading = new StaticChartReloading((StaticChartSession)view.ChartSessionBase);
			// StartReload is called on a new StaticChartReloading, and Succeeded is returned right
			// after that call.
			reloading.StartReload();
			return commands.CommandResult.Succeeded;
		}


		private static commands.CommandResult ToggleIndicatorToolTip(commands.ICommandTarget target) {
			ChartViewContentBase view = AsViewContent(target);
			// Flips a per-view flag only; nothing is repainted here.
			view.EnableIndicatorToolTip = !view.EnableIndicatorToolTip;
			return commands.CommandResult.Succeeded;
		}

		private static commands.CommandResult ToggleLockIndicatorFigures(commands.ICommandTarget target) {
			ChartViewContentBase view = AsViewContent(target);
			ChartDrawing.LocalSettings ls = view.ChartDrawing.ChartLocalSettings;
			// An empty lastLockedIndicatorFigurePos means the figures are not locked yet, so the
			// command locks them; any other value unlocks them.
			if(ls.lastLockedIndicatorFigurePos.IsEmpty)
				view.ChartDrawing.LockIndicatorFigurePos();
			else
				view.ChartDrawing.UnlockIndicatorFigurePos();
			return commands.CommandResult.Succeeded;
		}

		private static commands.CommandResult ToggleVisibleIndicatorFigure(commands.ICommandTarget target) {
			ChartViewContentBase view = AsViewContent(target);
			ChartDrawing.LocalSettings ls = view.ChartDrawing.ChartLocalSettings;
			// This flag lives in the drawing's local settings, so the container is invalidated to
			// show or hide the figures at once.
			ls.enableFigureDrawing = !ls.enableFigureDrawing;
			if(view.ContainerControl!=null)
				view.ContainerControl.Invalidate();
			return commands.CommandResult.Succeeded;
		}


		private static commands.CommandResult ToggleInterlockStock(commands.ICommandTarget target) {
			ChartViewContentBase view = AsViewContent(target);
			// Flips the session's InterlockStock flag; no other state is touched here.
			view.ChartSessionBase.InterlockStock = ! view.ChartSessionBase.InterlockStock;
			return commands.CommandResult.Succeeded;
		}


		private static commands.CommandResult ShowNewsSettingsDialog(commands.ICommandTarget target) {
			// Only the first registered news-settings extension is ever used; with none registered
			// the command is NotApplicable.
			INewsSettingsMenu[] handlers = (INewsSettingsMenu[])ChartPlugin.Instance.NewsSettingsExtensionPoint.GetExtensions();
			if(handlers.Length==0)
				return commands.CommandResult.Failed_NotApplicable;
			try {
				ChartViewContentBase view = AsViewContent(target);
				// The first custom-code sticky supplies the current configuration; without one
				// there is nothing to configure.
				RuntimeSticky sticky = view.ChartSessionBase.ChartDocument.StickySet.FindFirstCustomCodeSticky();
				if(sticky==null)
					return commands.CommandResult.Failed_NotApplicable;
				ChartSchema schema = view.ChartSessionBase.GetSourceSchema();
				ICustomCodeStickyConfiguration newconfig;
				DialogResult r = handlers[0].ShowSettingsDialog(sticky.CostomCodeStickyConfiguration,out newconfig);
				if(r==DialogResult.OK) {
					// On OK, the new configuration is serialized by the sticky's custom code into
					// the source schema's NewsAppearance, and every chart's news is then refreshed
					// through RefreshNews.
					schema.NewsAppearance.Value = sticky.CustomCode.SerializeConfiguration(newconfig);
					return RefreshNews(target);
				}
				else
					return commands.CommandResult.Cancelled;
			}
			catch(Exception ex) {
				// Any exception from the dialog or serialization is reported and turned into
				// Failed instead of leaving the command.
				poderosa.RuntimeUtil.ReportException(ex);
				return commands.CommandResult.Failed;
			}
		}

		private static commands.CommandResult RefreshNews(commands.ICommandTarget target) {
			try {
				foreach(session.ISession sessions in velnonex.VelnonexPlugin.Instance.SessionManager.AllSessions) {
					ChartSessionBase cv = sessions as ChartSessionBase;
					// Only chart sessions with at least one sticky are touched; for those the
					// custom-code config and the sticky value cache are both dropped.
					if(cv!=null && cv.ChartDocument.StickySet.Count>0) {
						cv.ChartDocument.StickySet.ClearCustomCodeConfig();
						cv.ChartDocument.ValueCache.ClearSticky();
						if(cv.VelnonexViewContent.ContainerControl!=null)
							cv.VelnonexViewContent.ManualResize(); //再描画も走る
					}
				}
				return commands.CommandResult.Succeeded;
			}
			catch(Exception ex) {
				poderosa.RuntimeUtil.ReportException(ex);
				return commands.CommandResult.Failed;
			}		
		}

		private static commands.CommandResult PrintPreview(commands.ICommandTarget target) {
			ChartViewContentBase view = AsViewContent(target);
			//不測の事態(フェールセーフ)
			if(view.ChartSessionBase.ChartDocument.DocumentStatus != velnonex.VelnonexDocumentStatus.Complete)
				return commands.CommandResult.Failed_NotApplicable;
			// A missing printer is checked only after the document status, and it shows a warning
			// and returns Failed.
			if(System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count==0) {
				BUtil.ShowWarningMessageBox("利用可能なプリンタがありません");
				return commands.CommandResult.Failed;
			}
			// Preview opens for the whole chart session, not just the view.
			ChartPrintUtil.ShowPrintPreviewDialog(view.ChartSessionBase);
			return commands.CommandResult.Succeeded;
		}

		private static commands.CommandResult PrintDirect(commands.ICommandTarget target) {
			ChartViewContentBase view = AsViewContent(target);
			//不測の事態(フェールセーフ)
			if(view.ChartSessionBase.ChartDocument.DocumentStatus != velnonex.VelnonexDocumentStatus.Complete)
				return commands.CommandResult.Failed_NotApplicable;
			// Same guard order as PrintPreview: document status first, then at least one installed
			// printer.
			if(System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count==0) {
				BUtil.ShowWarningMessageBox("利用可能なプリンタがありません");
				return commands.CommandResult.Failed;
			}
			ChartPrintUtil.PrintDirect(view.ChartSessionBase);
			return commands.CommandResult.Succeeded;
		}

		public static Stock AsStock(commands.ICommandTarget target) {
			ChartViewContentBase view = AsViewContent(target);
			// Null when no chart is resolved; otherwise the session's current stock, which may
			// itself be null.
			return view!=null? view.ChartSessionBase.CurrentStock : null;
		}

		//市場指標か
		private static bool NotIndices(commands.ICommandTarget target) {
			Stock s = AsStock(target);
			// Enables the primary-market command only when a stock is found and its profile is not
			// a MarketIndex.
			return s!=null && ! (s.Profile is MarketIndex);
		}

		
		//静的チャートか
		private static bool IsStaticChart(commands.ICommandTarget target) {
			ChartViewContentBase view = AsViewContent(target);
			// True only when a chart view resolves and its session is a StaticChartSession.
			return view!=null && view.ChartSessionBase is StaticChartSession;
		}

		private static bool CanOrder(commands.ICommandTarget target) {
			// The connection is checked before resolving the stock, so a disconnected data source
			// disables ordering for every chart.
			if(!VelnonexRoot.DataSourceHost.IsConnected)
				return false;
			Stock s = AsStock(target);
			if(s==null)
				return false;
			return CanOrder(s);
		}

		public static bool CanOrder(Stock stock) {
			// Rejects null, market indices and stocks whose flags include Obsolete; the flag test
			// masks StockFlags.Obsolete, so other flags do not matter.
			if(stock==null || stock.Profile is MarketIndex || (stock.StockFlags & StockFlags.Obsolete)!=0)
				return false;
			DerivativeStockProfile p = stock.Profile as DerivativeStockProfile;
			// A derivative profile with IsGengetsuCombined set is also rejected; any other profile
			// passes.
			if(p!=null && p.IsGengetsuCombined)
				return false;
			return true;
		}
		
		//分割統合OKか
		private static bool IsSplitCommandEnabled(commands.ICommandTarget target) {
			
			// Split toggling is enabled only for a static chart whose current stock has a
			// BasicStockProfile; real-time charts and other profiles return false.
			ChartViewContentBase vc = AsViewContent(target);
			if(vc!=null && vc.ChartSessionBase is StaticChartSession) {
				Stock stock = vc.ChartSessionBase.CurrentStock;
				return stock!=null && stock.Profile is BasicStockProfile;
			}
			return false;
		}
	}


}
