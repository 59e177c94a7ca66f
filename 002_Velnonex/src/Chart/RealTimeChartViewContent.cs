/*
 * Shows a real-time chart beside an info zone made of current price, ita and tick panels, laid out
 * by a rectangle operator that DoLayout rebuilds. DocumentEvent watches for the document to finish
 * loading and starts the panel animations once, then runs DocumentEventBody on each event while
 * the document is Complete. That body compares counters saved from the previous call with the
 * document's current values. New ticks push chart data and the price-move effect, a changed chart
 * length re-ranges the scrollbar, and a changed ita tag or tick motion count restarts animations.
 * PrepareStockChange resets those counters so the next stock's data is treated as new.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;

using Poderosa.Commands;
using Velnonex.Environment;
using Velnonex.Data;
using Velnonex.Values;
using Velnonex.Drawing;
using Velnonex.Forms;
using Velnonex.Ordering;
using Brarevan.LocationOperation;
using RuntimeInt = Brarevan.LocationOperation.RectOp.RuntimeInt;

namespace Velnonex.Chart {
	public class RealTimeChartViewContent : ChartViewContentBase {
		private const int FRAME_MARGIN = 3;

		private RealTimeChartSession _session;
		private RealTimeChartViewSettings _viewSettings;

		private ItaGraphics _itaGraphics;
		private CurrentPriceInfoGraphicsBase _priceInfoGraphics;
		private TickGraphics _tickGraphics;

		private BRect _chartAreaRect;

		//Document Event用
		private int _lastTimeAndSalesCount;
		/// <summary>
		/// The _last* fields and _itaMotionCount hold the values seen at the previous
		/// DocumentEventBody; a difference from the document's current value signals new data.
		/// </summary>
		private int _lastChartLength;
		private DataChangeTag _itaMotionCount;
		private int _lastTickMotionCount;
		private int _lastOHLMotionCount;
		private int _lastBestBidAskMotionCount;
		/// <summary>
		/// Starts true so that the first Complete status seen after construction or a stock change
		/// starts the animations.
		/// </summary>
		private bool _loadPending = true;

		//可視性管理
		private CurrentPriceInfoGraphicsSettings.LayoutStyle _currentPriceLayout;
		private ChartDrawingSettings.LayoutStyle _chartLayout;
		private ItaLayoutParam _itaLayout;
		private TickLayoutParam _tickLayout;
		
		public RealTimeChartViewContent(RealTimeChartSession session, RealTimeChartDocument doc)
			: base(session, doc) {
			_session = session;
			ChartPreferences pref = VelnonexRoot.FixedPreferences.Chart;
			_viewSettings = pref.RealTimeChartViewSettings;
			_chartLayout = pref.ChartDrawingSettings.layoutStyle;
			_currentPriceLayout = pref.CurrentPriceInfoGraphicsSettings.layoutStyle;
			_itaLayout = new ItaLayoutParam(pref.ItaGraphicsSettings);
			_tickLayout = new TickLayoutParam(pref.TickGraphicsSettings);

			// FX editions use the FX price panel and a tick panel without volume, and force the
			// ita layout to None before creating the ita panel.
			if (VelnonexVersionInfo.IsFXEdition) {
				_priceInfoGraphics = new CurrentPriceInfoGraphicsFX(
					_container, VelnonexPlugin.Instance.SansaPlatform, pref.CurrentPriceInfoGraphicsSettings, CurrentPriceInfoGraphicsFX.LayoutT.Default);
				_tickGraphics = new TickGraphics(_container, VelnonexPlugin.Instance.SansaPlatform, pref.TickGraphicsSettings, _tickLayout);
				_tickGraphics.DrawVolume = false;
				_itaLayout.LayoutStyle = ItaGraphicsSettings.LayoutStyle.None;
				_itaGraphics = new ItaGraphics(_container, VelnonexPlugin.Instance.SansaPlatform, pref.ItaGraphicsSettings, _itaLayout);
			}
			else {
				_priceInfoGraphics = new CurrentPriceInfoGraphicsST(
					_container, VelnonexPlugin.Instance.SansaPlatform, pref.CurrentPriceInfoGraphicsSettings, CurrentPriceInfoGraphicsST.LayoutT.Default);
				_itaGraphics = new ItaGraphics(_container, VelnonexPlugin.Instance.SansaPlatform, pref.ItaGraphicsSettings, _itaLayout);
				_tickGraphics = new TickGraphics(_container, Velnonex.Environment.VelnonexPlugin.Instance.SansaPlatform, pref.TickGraphicsSettings, _tickLayout);
			}

			_chartAreaRect = new BRect();
			BuildRectangleOperator();

			_itaMotionCount = new DataChangeTag();
		}

		#region Public Interface
		public override void Attach(VelnonexDefaultControl parent) {
			// The rectangle operator is sized to the parent's client area before the base attach
			// runs.
			_rectangleOperator.Rect(parent.ClientRectangle);
			base.Attach(parent);
			_itaGraphics.SetParent(_container);
			_priceInfoGraphics.SetParent(_container);
			_tickGraphics.SetParent(_container);
			// A document that is already Complete gets its data pushed right away, rather than
			// waiting for the next document event.
			if (_session.ChartDocument.DocumentStatus == VelnonexDocumentStatus.Complete) {
				_chartDrawing.DataUpdateDirect();
			}
		}

		public override void PrepareStockChange() {
			base.PrepareStockChange();
			// With every counter at zero, any existing ticks and chart length compare as changed
			// on the next event.
			_loadPending = true;
			_lastTimeAndSalesCount = 0;
			_itaMotionCount = new DataChangeTag();
			_lastTickMotionCount = 0;
			_lastOHLMotionCount = 0;
			_lastBestBidAskMotionCount = 0;
			_lastChartLength = 0;
		}

		public override IPoderosaMenuGroup[] CreateFreeLineMenuContent(FreeLine line) {
			// Only the Demonstration edition offers the alert toggle; other editions return null.
			if (VelnonexVersionInfo.EDITION == VelnonexEditions.Demonstration) {
				IPoderosaCommand cmd = new FreeLineCommands.ToggleLineCategory(_session.Document, line);
				PoderosaMenuGroupImpl m = new PoderosaMenuGroupImpl(new PoderosaMenuItemImpl(cmd, line.Category == FreeLineCategory.Normal ? "ラインをクロスしたらアラート通知(&A)" : "アラート通知を解除(&C)"));
				return new IPoderosaMenuGroup[] { m };
			}
			else {
				return null;
			}
		}

		public override IPoderosaMenuGroup[] CreateContextMenuContent() {
			List<IPoderosaMenuGroup> list = new List<IPoderosaMenuGroup>();
			list.Add(new ChartMenuGroups.RealtimeChartSettingsMenuGroup());
			//注文が使える場合
			if (null != OrderingPlugin.Instance)
				list.Add(new ChartMenuGroups.ChartOrderMenuGroup());
			list.Add(new ChartMenuGroups.DataSettingMenuGroup(new ChartViewContentBase.SetStockCommand(this), false)); //コード入力がないので
			list.Add(new ChartMenuGroups.ChartUIMenuGroup(VelnonexVersionInfo.IsFXEdition));
			return list.ToArray();
		}

		public override void DocumentEvent() {
			RealTimeChartDocument doc = _session.Document;
			// A Loading status re-arms _loadPending, so after a reload the animations start again
			// on the next Complete.
			if (doc.DocumentStatus == VelnonexDocumentStatus.Loading)
				_loadPending = true;
			else if (_loadPending) {
				if (doc.DocumentStatus == VelnonexDocumentStatus.Complete) {
					_loadPending = false;
					bool isDerivative = doc.Stock.Profile.IsDerivative;

					// Animations start only when a container exists. The order-count flag and
					// animation time are set regardless.
					if (_container != null)
						_itaGraphics.StartItaMotion(doc.RealtimeIta);
					_itaGraphics.EnableOrderCount = doc.Stock.Market == StockExchange.J;
					//NOTICE この後はよい値を取るようになる。

					_priceInfoGraphics.AnimationTimeSec = isDerivative ? 0.25 : 0.5; 
					if (_container != null)
						_priceInfoGraphics.StartMotion(doc.IntraDayTrade.CurrentPriceInfo);
					if (_container != null)
						_tickGraphics.StartMotion(doc.IntraDayTrade.TimeAndSales, doc.Stock, false);
				}
			}
			base.DocumentEvent();

			//以下Document Event の処理
			if (doc.DocumentStatus == VelnonexDocumentStatus.Complete) {
				DocumentEventBody();
			}
		}

		protected override void OnStockChanged(object sender, EventArgs args) {
			base.OnStockChanged(sender, args);
		}

		private void DocumentEventBody() {
			try { //整数オーバーフローなどがあった場合はpoderosa側で処理しない可能性もありこの呼び出しでけっこう実害あったので
				RealTimeChartDocument doc = _session.Document;
				if (doc.IntraDayTrade == null || _container == null)
					return;
				TimeAndSales timeAndSales = doc.IntraDayTrade.TimeAndSales;
				//socket error?
				if (timeAndSales.Count == 0 && timeAndSales.Count < _lastTimeAndSalesCount) {
					//先行してTimeAndSalesのリセットが来たかもしれない(現在必ずしもそうなっていない)
					doc.ReloadQuote();
					// The tick count dropped to zero from a positive value. The quote is reloaded,
					// the view scrolls to the newest candle, and the stored count becomes 0 so
					// later ticks count as new.
					_scrollBar.SetValueToMaximum();
					_chartDrawing.DataUpdateDirect();
					_lastTimeAndSalesCount = timeAndSales.Count;
					_tickGraphics.StartMotion(doc.IntraDayTrade.TimeAndSales, doc.Stock, false);
				}

				// Example: a stored count of 10 and a current count of 13 means three new ticks;
				// the stored count becomes 13.
				if (timeAndSales.Count > _lastTimeAndSalesCount) {
					//未確定足用のindicator値もリセットする必要がある
					doc.ClearLastIndicatorValueCache();
					if (_itaGraphics.DataAnimationTimer.IsActive()) {
						RealtimeIta realtimeIta = VelnonexRoot.ItaProvider.Lookup(doc.Stock);
						realtimeIta.SetupPriceEffect(timeAndSales.LastPrice);
					}
					//perform process to chart price data
					_chartDrawing.BeginDataUpdate();

					// The effect takes the last price (0 when no tick is present), the price of
					// the tick before it (or the last price again when there are fewer than two
					// ticks), and an uptick flag set when PreDifferentPrice is below LastPrice.
					ChartScaleInfo.PriceMoveEffectT eff = _chartDrawing.ChartScaleInfo.PriceMoveEffect;
					if (VelnonexRoot.FixedPreferences.Chart.EnableChartAnimation) {
						eff.available = true;
						TickData last = timeAndSales.LastTick;
						eff.lastPrice = last != null ? last.Price : 0; //ティックは追加前にReloadQuoteされる可能性がある。この時Nullが返ることがある。
						eff.semiLastPrice = (timeAndSales.Count >= 2) ? timeAndSales.TickAt(timeAndSales.Count - 2).Price : eff.lastPrice;
						eff.isUptick = timeAndSales.PreDifferentPrice < timeAndSales.LastPrice;
					}
					else {
						eff.available = false;
					}

					_lastTimeAndSalesCount = timeAndSales.Count;
					// The stored count is updated inside the BeginDataUpdate/EndDataUpdate bracket
					// before EndDataUpdate is called.
					_chartDrawing.EndDataUpdate();
					_tickGraphics.StartMotion(doc.IntraDayTrade.TimeAndSales, doc.Stock, true);
				}

				//Chart Section
				int cur_len = doc.SectionInfo.GetDisplayLength();
				if (_lastChartLength != cur_len) { //ザラ場中における足の取得時刻の隙間や、timeandsales取得以前の本日寄り値の取得など、でチャートの足が増える。
					// The view follows the newest candle when it sits at the old last index or has
					// no valid position. Example: old length 30 at index 29, new length 31, so the
					// end moves to 30. At index 20 the view stays at 20.
					int own_index = _chartDrawing.DisplayPosition.IsEmpty ? -1 : _chartDrawing.DisplayPosition.ToDisplayIndex(); //invalid range index => -1
					bool own_is_last = own_index == -1 || own_index == _lastChartLength - 1;
					//scrollbar
					_scrollBar.SetRange(_chartDrawing.GetMaxCandleCount(), cur_len);
					_scrollBar.SetScrollPositionByEnd(own_is_last ? (cur_len - 1) : own_index);

					//source change
					_chartDrawing.DisplayPosition = doc.SectionInfo.GetChartPosition(_scrollBar.ScrollEndPosition);
					_lastChartLength = cur_len;
				}
				
				//info zone
				RealtimeIta itaTick = doc.RealtimeIta;
				// The ita animation restarts only when the document's change tag differs from the
				// copy taken at the last start.
				if (itaTick != null && !_itaMotionCount.Equals(itaTick.DataChangeTag)) {
					_itaGraphics.StartItaMotion(itaTick);
					_itaMotionCount.Let(itaTick.DataChangeTag); //montionは非同期なので、複数回itaTickから開始されることを防止する意味あり
				}
				CurrentPriceInfo cpi = doc.IntraDayTrade.CurrentPriceInfo;
				if (_lastTickMotionCount != cpi.TickMotionCount) {
					_priceInfoGraphics.StartMotion(cpi);
					_lastTickMotionCount = cpi.TickMotionCount;
				}
				// These two counters are only recorded; no animation starts from them.
				if (_lastOHLMotionCount != cpi.OHLMotionCount) {
					_lastOHLMotionCount = cpi.OHLMotionCount;
				}
				if (_lastBestBidAskMotionCount != cpi.BestBidAskMotionCount) {
					_lastBestBidAskMotionCount = cpi.BestBidAskMotionCount;
				}

				doc.FreeLineCrossChecker.ShowPopupWindowForNewItems();
				// Invalidation happens after every update in the body, so one repaint covers all
				// of them.
				_container.Invalidate();
			}
			catch (Exception e) {
				Poderosa.RuntimeUtil.ReportException(e);
			}
		}

		public override void OnPaint(PaintEventArgs args) {
			try {
				// When PaintIncompleteCases reports that it handled the paint, nothing else is
				// drawn.
				if (PaintIncompleteCases(args))
					return;

				Graphics g = args.Graphics;
				// One 2-pixel pen draws the rounded borders of all three panels with high-quality
				// smoothing. Panels with empty bounds get no border, and smoothing is restored
				// before the panels paint.
				Pen border_pen = new Pen(VelnonexRoot.FixedPreferences.Chart.CurrentPriceInfoGraphicsSettings.borderColor.col, 2);
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
				Rectangle circum_rect = _priceInfoGraphics.Bound.Value;
				if (!circum_rect.IsEmpty)
					RoundRectUtil.Draw(g, border_pen, circum_rect, 5);
				circum_rect = _itaGraphics.Bound.Value;
				if (!circum_rect.IsEmpty)
					RoundRectUtil.Draw(g, border_pen, circum_rect, 5);
				circum_rect = _tickGraphics.Bound.Value;
				if (!circum_rect.IsEmpty)
					RoundRectUtil.Draw(g, border_pen, circum_rect, 5);

				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
				border_pen.Dispose();

				Rectangle clip = args.ClipRectangle;

				//ここで描画順を立てることによって、現在値情報や板がチャートペインの境界を覆い隠したりこの上に乗ったりすることを防ぐ
				_priceInfoGraphics.Paint(g, clip);
				_itaGraphics.Paint(g, clip);
				_tickGraphics.Paint(g, clip);

				// The chart and free lines are painted only when the chart layout is not None.
				if (_chartLayout != ChartDrawingSettings.LayoutStyle.None) {
					_chartDrawing.Paint(g, clip);
					PaintFreeLines(g, clip);
				}

				//Codeボックス以下の情報領域描画
				float posy = _codeInputBox.Bottom + 2;

				//見えないアイテムの情報
				if (_omittedItemInfoText != null) {
					g.DrawString(_omittedItemInfoText, _chartDrawing.ChartDrawingSettings.stockInfoFont.F, _chartDrawing.ChartDrawingSettings.warningColor.B,
						 _codeInputBox.Left, posy);
					posy += 10;
				}

				//烙印
				IntraDayTradeWarnings wstatus = _session.Document.IntraDayTrade.WarningStatus;
				if (wstatus != IntraDayTradeWarnings.None) {
					// Of the warning values, only TickSpilled draws text.
					switch (wstatus) {
						case IntraDayTradeWarnings.TickSpilled:
							g.DrawString("TICKの一部が取得できませんでした。画面をすべて閉じてから再表示してください。", _chartDrawing.ChartDrawingSettings.stockInfoFont.F, _chartDrawing.ChartDrawingSettings.warningColor.B,
								_codeInputBox.Left, posy);
							break;
					}
				}
			}
			catch(Exception ex) {
				Poderosa.RuntimeUtil.ReportException(ex);
			}
		}

		public override void Dispose() {
			base.Dispose();
			_itaGraphics.Dispose();
			_priceInfoGraphics.Dispose();
			_tickGraphics.Dispose();
		}

		public override void DoLayout() {
			// The operator is rebuilt from the current layout fields before AdjustToLatest runs.
			BuildRectangleOperator();
			AdjustToLatest();
		}

		public override void ManualResize() {
			base.ManualResize();
			RealTimeChartDocument doc = _session.Document;
			if (doc.IntraDayTrade != null && _container != null) {
				IntraDayTrade idt = doc.IntraDayTrade;
				//なぜか解決しないのを、手動で画面幅が変えると解決する・・・
				if (!_tickGraphics.Bound.IsEmpty)
					_tickGraphics.StartMotion(idt.TimeAndSales, idt.Stock, false);
				if (_currentPriceLayout != CurrentPriceInfoGraphicsSettings.LayoutStyle.None)
					_priceInfoGraphics.StartMotion(idt.CurrentPriceInfo);
			}
		}

		private void BuildRectangleOperator() {
			ItaGraphicsSettings its = VelnonexRoot.FixedPreferences.Chart.ItaGraphicsSettings;
			// Example: a pitch of 16 and a margin of 4 give 16*11 + 4*2 = 184 pixels.
			int ita_height = its.pitch.V * 11 + its.margin.V * 2;//固定枚数ならこのぐらいがベスト。ITAGraphics.Calclayout


            // chart_visible and infozone_visible are locals captured by the delegates below. Their
            // values are fixed when this method runs, so later layout changes need a rebuild.
            bool chart_visible = _chartLayout != ChartDrawingSettings.LayoutStyle.None;

            //infozone_visible = true → 現在値、板、TICKの表示をする。
            bool infozone_visible = _currentPriceLayout != CurrentPriceInfoGraphicsSettings.LayoutStyle.None 
                                    || _itaLayout.LayoutStyle != ItaGraphicsSettings.LayoutStyle.None
                                    || _tickLayout.LayoutStyle != TickGraphicsSettings.LayoutStyle.None;
			// Example: with itaWidth 280 and the info zone visible, the target is 280 and the
			// total 560. A hidden zone gives 0 for both.
			RuntimeInt target_width = new RuntimeInt(delegate() { return infozone_visible ? _viewSettings.itaWidth.V : 0; });
			RuntimeInt total_width = new RuntimeInt(delegate() { return infozone_visible ? _viewSettings.itaWidth.V*2 : 0; });

			// The scrollbar height is cut from the bottom and the header height from the top. The
			// info zone then splits off to the right of a visible chart, or from the bottom when
			// the chart is hidden. Each panel gets a top slice 10 pixels larger than its
			// configured height, or 0 when hidden, shrunk by 5 on every side.
			RectangleOperatorBuilder b = new RectangleOperatorBuilder().Cut(SplitDir.Bottom, _scrollBar.AsControl.Height).Cut(SplitDir.Top, _viewSettings.headerHeight.V)
			.ProbeBRect(_chartDrawing.OutBoundRect)
			.SplitFixed(chart_visible ? SplitDir.Right : SplitDir.Bottom, target_width, chart_visible ? total_width : target_width) //一番右のsplitfixedはさっき作った「信号」が入る
			 .SplitFixed(SplitDir.Top, new RuntimeInt(   //現在値情報を消す
					delegate() { return _currentPriceLayout != CurrentPriceInfoGraphicsSettings.LayoutStyle.None ? _viewSettings.priceAreaHeight.V + 10 : 0; }
				))
			   .Shrink(5)
			   .Append(_priceInfoGraphics.RectOp)
			  .CloseBranch();
			// The ita slice is added only in the XDSSDemo and Demonstration editions.
			if (VelnonexVersionInfo.EDITION == VelnonexEditions.XDSSDemo || VelnonexVersionInfo.EDITION == VelnonexEditions.Demonstration) {
				b.SplitFixed(SplitDir.Top, new RuntimeInt(
					delegate() { return _itaLayout.LayoutStyle != ItaGraphicsSettings.LayoutStyle.None ? ita_height + 10 : 0; }
				)) //板を消す
				.Shrink(5)
				.Append(_itaGraphics.RectOp)
				.CloseBranch();
			}
			b.SplitFixed(SplitDir.Top, new RuntimeInt(
					delegate() { return _tickLayout.LayoutStyle != TickGraphicsSettings.LayoutStyle.None ? _viewSettings.tickHeight.V + 10 : 0; }
				))
			  .Shrink(5)
			  .Append(_tickGraphics.RectOp)
			 .CloseBranch()
			.CloseBranch();
			if (chart_visible)
				b.Append(_chartDrawing.RectOp);
			else
				b.CornerOffset(RectCorner.TopLeft, 0, 0, 0, 0).Append(_chartDrawing.RectOp); //非表示の場合はサイズラベルが何かしらのレイアウトに参加する必要がある
			_rectangleOperator = b.Finish();
		}

		/// <summary>
		/// Lists each info panel whose layout is enabled but which received empty bounds. The list
		/// is created only when needed, and the base class contributes only when the chart is
		/// visible.
		/// </summary>
		public override void GetOmittedScreenItemList(ref List<string> list) {
			if (_chartLayout != ChartDrawingSettings.LayoutStyle.None)
				base.GetOmittedScreenItemList(ref list);
			if (_currentPriceLayout != CurrentPriceInfoGraphicsSettings.LayoutStyle.None && _priceInfoGraphics.Bound.IsEmpty) {
				if (list == null)
					list = new List<string>();
				list.Add("現在値情報");
			}
			if (_itaLayout.LayoutStyle != ItaGraphicsSettings.LayoutStyle.None && _itaGraphics.Bound.IsEmpty) {
				if (list == null)
					list = new List<string>();
				list.Add("板");
			}
			if (_tickLayout.LayoutStyle != TickGraphicsSettings.LayoutStyle.None && _tickGraphics.Bound.IsEmpty) {
				if (list == null)
					list = new List<string>();
				list.Add("TICK");
			}
		}


		/// <summary>
		/// The setters only store the value. The per-panel delegates read these fields directly,
		/// but the chart and whole-zone visibility are fixed until BuildRectangleOperator runs
		/// again, for example through DoLayout.
		/// </summary>
		public CurrentPriceInfoGraphicsSettings.LayoutStyle CurrentPriceLayout {
			get { return _currentPriceLayout;  }
			set { _currentPriceLayout = value;  }
		}
		public ChartDrawingSettings.LayoutStyle ChartLayout {
			get { return _chartLayout; }
			set { _chartLayout = value; }
		}
		public ItaLayoutParam ItaLayout {
			get { return _itaLayout;  } 
		}
		public TickLayoutParam TickLayout {
			get { return _tickLayout;  }
		}
		#endregion
	} //End of class
} //End of namespace
