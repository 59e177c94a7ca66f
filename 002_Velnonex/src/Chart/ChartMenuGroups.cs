using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Poderosa;
using Poderosa.Commands;

using Velnonex.Data;
using Velnonex.Environment;

namespace Velnonex.Chart {
	/// <summary>
	/// チャートのコンテキストメニュー。ターゲットはチャートのビューで、ChartCommandsのコマンドを並べる。
	/// </summary>
	public static class ChartMenuGroups {
		private static ChartCommands Commands {
			get { return ChartPlugin.Instance.ChartCommands; }
		}

		//CanExecuteで有効、checkedがtrueを返すとチェック
		private class Item : VelnonexMenuItemImpl {
			private CanExecuteDelegate _checked;
			public Item(IPoderosaCommand command, string text, CanExecuteDelegate check) : base(command, text) {
				_checked = check;
			}
			public override bool IsChecked(ICommandTarget target) {
				return _checked!=null && ChartCommands.AsViewContent(target)!=null && _checked(target);
			}
		}
		private static IPoderosaMenu I(IPoderosaCommand command, string text) {
			return new Item(command, text, null);
		}
		private static IPoderosaMenu I(IPoderosaCommand command, string text, Predicate<ChartViewContentBase> check) {
			return new Item(command, text, delegate(ICommandTarget t) { return check(ChartCommands.AsViewContent(t)); });
		}
		private static IPoderosaMenu[] CommonSettings() {
			ChartCommands c = Commands;
			return new IPoderosaMenu[] {
				I(c.showTechinalIndicatorsDialog, "テクニカル指標の設定(&T)..."),
				I(c.toggleVisibleIndicatorFigure, "指標リスト表示(&F)", v => v.ChartDrawing.ChartLocalSettings.enableFigureDrawing),
				I(c.toggleLockIndicatorFigures, "指標の数値表示をロック(&L)", v => !v.ChartDrawing.ChartLocalSettings.lastLockedIndicatorFigurePos.IsEmpty),
				I(c.toggleIndicatorToolTip, "指標編集ツールチップ(&E)", v => v.EnableIndicatorToolTip),
				I(c.toggleInterlockStock, "銘柄指定を連動(&I)", v => v.ChartSessionBase.InterlockStock),
				I(c.clearFreeLine, "自由直線のクリア(&C)")
			};
		}

		public class StaticChartSettingsMenuGroup : PoderosaMenuGroupImpl {
			public StaticChartSettingsMenuGroup() : base(Concat(CommonSettings(),
				I(Commands.toggleReflectSplit, "分割を反映(&S)", v => VelnonexRoot.FixedPreferences.Chart.ReflectSplit!=SplitReflection.None),
				I(Commands.showPointAndFigure, "ポイント＆フィギュア(&P)..."),
				I(Commands.refreshNews, "ニュースの更新(&N)"),
				I(Commands.reloadStaticChart, "リロード(&R)"))) {
			}
		}

		public class RealtimeChartSettingsMenuGroup : PoderosaMenuGroupImpl {
			public RealtimeChartSettingsMenuGroup() : base(Concat(CommonSettings(),
				I(Commands.showAllTickData, "全歩み値の表示(&A)..."),
				new VelnonexMenuFolder("表示(&V)", new IPoderosaMenuGroup[] { new PoderosaMenuGroupImpl(
					Layout("チャート(&C)", v => v.ChartLayout!=ChartDrawingSettings.LayoutStyle.None, v => v.ChartLayout = v.ChartLayout==ChartDrawingSettings.LayoutStyle.None? ChartDrawingSettings.LayoutStyle.Normal : ChartDrawingSettings.LayoutStyle.None),
					Layout("時価(&P)", v => v.CurrentPriceLayout!=CurrentPriceInfoGraphicsSettings.LayoutStyle.None, v => v.CurrentPriceLayout = v.CurrentPriceLayout==CurrentPriceInfoGraphicsSettings.LayoutStyle.None? CurrentPriceInfoGraphicsSettings.LayoutStyle.Normal : CurrentPriceInfoGraphicsSettings.LayoutStyle.None),
					Layout("板(&I)", v => v.ItaLayout.LayoutStyle!=ItaGraphicsSettings.LayoutStyle.None, v => v.ItaLayout.LayoutStyle = v.ItaLayout.LayoutStyle==ItaGraphicsSettings.LayoutStyle.None? VelnonexRoot.FixedPreferences.Chart.ItaGraphicsSettings.layoutStyle : ItaGraphicsSettings.LayoutStyle.None),
					Layout("歩み値(&T)", v => v.TickLayout.LayoutStyle!=TickGraphicsSettings.LayoutStyle.None, v => v.TickLayout.LayoutStyle = v.TickLayout.LayoutStyle==TickGraphicsSettings.LayoutStyle.None? TickGraphicsSettings.LayoutStyle.Normal : TickGraphicsSettings.LayoutStyle.None)
					) }))) {
			}
			//リアルタイムチャートの各部分の表示切り替え。切り替えたらレイアウトし直す
			private static IPoderosaMenu Layout(string text, Predicate<RealTimeChartViewContent> check, Action<RealTimeChartViewContent> toggle) {
				return new Item(new PoderosaCommandImpl(delegate(ICommandTarget t) {
					RealTimeChartViewContent v = ChartCommands.AsRealTimeViewContent(t);
					toggle(v);
					v.DoLayout();
					return CommandResult.Succeeded;
				}, delegate(ICommandTarget t) { return ChartCommands.AsRealTimeViewContent(t)!=null; }), text, delegate(ICommandTarget t) { return check(ChartCommands.AsRealTimeViewContent(t)); });
			}
		}

		public class ChartOrderMenuGroup : PoderosaMenuGroupImpl {
			public ChartOrderMenuGroup() : base(I(Commands.showNewOrderDialog, "新規注文(&O)...")) {
			}
		}

		/// <summary>
		/// 銘柄の指定。setStockには引数で銘柄(AbstractStockProfile)を渡す。code_inputならコード入力ボックスへ移る項目も置く。
		/// </summary>
		public class DataSettingMenuGroup : PoderosaMenuGroupImpl {
			public DataSettingMenuGroup(IPoderosaCommand setStock, bool code_input) : base(Items(setStock, code_input)) {
			}
			private static IPoderosaMenu[] Items(IPoderosaCommand setStock, bool code_input) {
				List<IPoderosaMenu> l = new List<IPoderosaMenu>();
				if (code_input)
					l.Add(I(new PoderosaCommandImpl(delegate(ICommandTarget t) {
						ChartCommands.AsViewContent(t).OnKeyDown(new KeyEventArgs(Keys.F2));
						return CommandResult.Succeeded;
					}, ChartCommands.IsChartAvailable), "銘柄コードの入力(&D)"));
				l.Add(I(MoveStock(setStock, true), "次の銘柄(&N)"));
				l.Add(I(MoveStock(setStock, false), "前の銘柄(&B)"));
				l.Add(new VelnonexMenuFolder("市場(&M)", new IPoderosaMenuGroup[] { new PoderosaMenuGroupImpl(
					I(Commands.selectPrimaryMarket, "主市場(&P)"), I(Commands.selectSecondaryMarket, "副市場(&S)")) }));
				l.Add(I(Commands.addToBookmark, "ブックマークへ追加(&K)..."));
				return l.ToArray();
			}
			private static IPoderosaCommand MoveStock(IPoderosaCommand setStock, bool next) {
				return new PoderosaCommandImpl(delegate(ICommandTarget t) {
					Stock s = ChartCommands.AsStock(t);
					AbstractStockProfile p = next? VelnonexRoot.GlobalStockCollection.GetNextStock(s.Profile) : VelnonexRoot.GlobalStockCollection.GetPrevStock(s.Profile);
					return p==null? CommandResult.Failed_NotApplicable : setStock.InternalExecute(t, p);
				}, delegate(ICommandTarget t) { return ChartCommands.AsStock(t)!=null; });
			}
		}

		/// <summary>
		/// 同じタブでのチャート(スキーマ)の切り替えと、chart_type_visibleならローソク足の見た目の切り替え
		/// </summary>
		public class ChartUIMenuGroup : PoderosaMenuGroupImpl {
			public ChartUIMenuGroup(bool chart_type_visible) : base(Items(chart_type_visible)) {
			}
			private static IPoderosaMenu[] Items(bool chart_type_visible) {
				List<IPoderosaMenu> l = new List<IPoderosaMenu>();
				l.Add(new VelnonexMenuFolder("チャートの切り替え(&C)", ChartSchemaMenuGroup.Groups(null, ChartOpenCommand.OpenStyleT.SameSession)));
				if (chart_type_visible) {
					List<IPoderosaMenu> types = new List<IPoderosaMenu>();
					foreach (CandleAppearance a in Enum.GetValues(typeof(CandleAppearance)))
						types.Add(CandleAppearanceItem(a));
					l.Add(new VelnonexMenuFolder("足の表示(&A)", new IPoderosaMenuGroup[] { new PoderosaMenuGroupImpl(types.ToArray()) }));
				}
				return l.ToArray();
			}
			private static readonly string[] CandleAppearanceText = { "ローソク足(&N)", "バーチャート(&B)", "スプレッド付き(&S)" };
			private static IPoderosaMenu CandleAppearanceItem(CandleAppearance a) {
				return I(new PoderosaCommandImpl(delegate(ICommandTarget t) {
					ChartViewContentBase v = ChartCommands.AsViewContent(t);
					v.ChartSessionBase.GetSourceSchema().CandleAppearance.Value = a.ToString();
					v.ReloadPreference();
					v.ManualResize();
					return CommandResult.Succeeded;
				}, ChartCommands.IsChartAvailable), CandleAppearanceText[(int)a], v => v.ChartDrawing.ChartLocalSettings.candleAppearance==a);
			}
		}

		/// <summary>
		/// 拡張キットのチャート(スタティック、リアルタイムの順)を開くメニュー
		/// </summary>
		public class ChartSchemaMenuGroup : PoderosaMenuGroupImpl {
			private bool _static;
			private Stock _stock;
			private ChartOpenCommand.OpenStyleT _style;

			private ChartSchemaMenuGroup(bool is_static, Stock stock, ChartOpenCommand.OpenStyleT style) {
				_static = is_static;
				_stock = stock;
				_style = style;
			}
			public override bool IsVolatileContent {
				get { return true; }
			}
			public override IPoderosaMenu[] ChildMenus {
				get {
					List<ChartSchema> schemas = new List<ChartSchema>();
					if (_static)
						VelnonexRoot.SchemaRoot.CollectStaticChartSchema(schemas);
					else
						VelnonexRoot.SchemaRoot.CollectRealTimeChartSchema(schemas);
					return schemas.ConvertAll<IPoderosaMenu>(s => new VelnonexMenuItemImpl(
						new ChartOpenCommand(s, _stock, _style) { UseTargetSessionStock = _stock==null }, s.description.ParseMandatoryString())).ToArray();
				}
			}

			internal static IPoderosaMenuGroup[] Groups(Stock stock, ChartOpenCommand.OpenStyleT style) {
				return new IPoderosaMenuGroup[] { new ChartSchemaMenuGroup(true, stock, style), new ChartSchemaMenuGroup(false, stock, style) };
			}
			public static IPoderosaMenuGroup[] GroupArrayInNewTab(Stock stock) {
				return Groups(stock, ChartOpenCommand.OpenStyleT.NewTab);
			}
		}

		private static IPoderosaMenu[] Concat(IPoderosaMenu[] a, params IPoderosaMenu[] b) {
			List<IPoderosaMenu> l = new List<IPoderosaMenu>(a);
			l.AddRange(b);
			return l.ToArray();
		}
	}
}
