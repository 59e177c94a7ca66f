/*
 * Builds and caches the main toolbar's button set, choosing which buttons appear from the edition
 * constant in VelnonexVersionInfo. Chart buttons are drop-downs: a collector fills a list from
 * VelnonexRoot.SchemaRoot, and a second delegate turns a chosen item into its command. Dialog
 * buttons wrap an existing command from another plugin's singleton. The ToolBarElements getter
 * builds the array through CreateElements on first read and then returns that same array.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Collections;
using Poderosa;
using Poderosa.Forms;
using Poderosa.Preferences;
using Velnonex.Environment;
using Velnonex.Xml;
using Poderosa.Commands;

namespace Velnonex.Forms {
	/// <summary>
	/// Main toolbar whose buttons depend on VelnonexVersionInfo.EDITION. The set is built on first
	/// access and cached, so later changes are not reflected.
	/// </summary>
	public class VelnonexToolBar : IToolBarComponent {
		public delegate void CollectorDelegate(IList l);

		IToolBarElement[] _elements;

		public VelnonexToolBar() {
		}

		private void CreateElements() {
			//チャートレイアウトはエディションによって異なる
			DropDownExtensionKitItemToolBarElement.CommandConstructorDelegate ccd = delegate(ExtensionKitItem item) {
				return ((ViewSchemaBase)item).SessionOpenCommand;
			};
			List<IToolBarElement> list = new List<IToolBarElement>();
			// There is no default branch, so an edition not listed here gets an empty array rather
			// than null, and the getter still caches it.
			switch (VelnonexVersionInfo.EDITION) {
				case VelnonexEditions.HatchukunTX: {
					list.Add(new DropDownExtensionKitItemToolBarElement(
						delegate(IList l) { VelnonexRoot.SchemaRoot.CollectStaticChartSchema(l); }, ccd, "チャート", 0, false));
					list.Add(new DropDownExtensionKitItemToolBarElement(
						delegate(IList l) { VelnonexRoot.SchemaRoot.CollectRealTimeChartSchema(l); }, ccd, "リアルタイム", 1, true));
					// The watch-list drop-down supplies its own command factory instead of ccd, so
					// its items need not be ViewSchemaBase.
					list.Add(new DropDownExtensionKitItemToolBarElement(
						delegate(IList l) { VelnonexRoot.SchemaRoot.CollectFigureBoardSchema(l); }, FigureBoard.FigureBoardSession.CreateOpenOrActivateSessionCommand, "ウォッチリスト", 5, true));
					// This command is built inline with a predicate that reads the live connection
					// state each time the host asks whether it can run. It is not fixed at toolbar
					// build time.
					list.Add(new DialogToolBarElement("アラート", 6, new PoderosaCommandImpl(Alert.AlertPlugin.Instance.OpenAlertList, delegate(ICommandTarget target) { return VelnonexRoot.DataSourceHost.IsConnected; })));
					list.Add(new DialogToolBarElement("ブックマーク", 12, Bookmark.BookmarkPlugin.Instance.OpenBookamrkCommand));
					break;
				}
				case VelnonexEditions.WelvoTroPersonal: {
						list.Add(new DropDownExtensionKitItemToolBarElement(
							delegate(IList l) { VelnonexRoot.SchemaRoot.CollectStaticChartSchema(l); }, ccd, "チャート", 0, false));
						list.Add(new DialogToolBarElement("スクリーニング", 1, Screening.ScreeningPlugin.Instance.OpenScreeningDialogCommand));
						list.Add(new DialogToolBarElement("自動売買検証", 2, Screening.ScreeningPlugin.Instance.OpenAutoTradingDialogCommand));
						// Because of this runtime flag, this edition has four or five buttons.
						// When the flag is set, the extra button goes in before the bookmark
						// button.
						if (BRuntimeOpts.ENABLE_JALDELIO_SCREENING) list.Add(new DialogToolBarElement("指定日騰落検索", 2, Screening.ScreeningPlugin.Instance.OpenJaldelioAutoTradingDialogCommand));
						list.Add(new DialogToolBarElement("ブックマーク", 3, Bookmark.BookmarkPlugin.Instance.OpenBookamrkCommand));
						break;
					}
				// Both demo editions fall through to the same block and get an identical toolbar.
				case VelnonexEditions.Demonstration:
				case VelnonexEditions.XDSSDemo: {
						list.Add(new DropDownExtensionKitItemToolBarElement(
							delegate(IList l) { VelnonexRoot.SchemaRoot.CollectRealTimeChartSchema(l); }, ccd, "リアルタイム", 1, false));
						list.Add(new DropDownExtensionKitItemToolBarElement(
							delegate(IList l) { VelnonexRoot.SchemaRoot.CollectStaticChartSchema(l); }, ccd, "チャート", 0, false));
						list.Add(new DropDownMenuToolBarElement(VelnonexPlugin.Instance.ToolbarTablePoint, "テーブル", 6));
						list.Add(new DialogToolBarElement("スクリーニング", 1, Screening.ScreeningPlugin.Instance.OpenScreeningDialogCommand));
						list.Add(new DialogToolBarElement("自動売買検証", 2, Screening.ScreeningPlugin.Instance.OpenAutoTradingDialogCommand));
						list.Add(new DialogToolBarElement("ブックマーク", 3, Bookmark.BookmarkPlugin.Instance.OpenBookamrkCommand));
						break;
					}
				case VelnonexEditions.FXDemo:
				case VelnonexEditions.CytaDex:
				case VelnonexEditions.CytaDex_Solromex:
					list.Add(new DropDownExtensionKitItemToolBarElement(
						delegate(IList l) { VelnonexRoot.SchemaRoot.CollectRealTimeChartSchema(l); }, ccd, "リアルタイム", 1, false));
					list.Add(new DropDownExtensionKitItemToolBarElement(
						delegate(IList l) { VelnonexRoot.SchemaRoot.CollectStaticChartSchema(l); }, ccd, "チャート", 0, false));
					list.Add(new DropDownMenuToolBarElement(VelnonexPlugin.Instance.ToolbarTablePoint, "テーブル", 6));
					list.Add(new DialogToolBarElement("自動売買検証", 2, Screening.ScreeningPlugin.Instance.OpenAutoTradingDialogCommand));
					break;
			}
			// The array is created only here. Nothing later resets _elements, so the layout chosen
			// at first access stays for the life of this instance.
			_elements = list.ToArray();
		}

		#region IToolBarComponent
		public IToolBarElement[] ToolBarElements {
			get {
				// A null check is the only marker of "not built yet". Building needs the other
				// plugins' Instance singletons to exist, so it runs lazily rather than in the
				// constructor.
				if(_elements==null)
					CreateElements();
				return _elements;
			}
		}
		public Size BarImageSize {
			get {
				return new Size(24, 24);
			}
		}
		#endregion


		#region IAdapter
		public IAdaptable GetAdapter(Type adapter) {
			return BUtil.DefaultGetAdapter(this, adapter);
		}
		#endregion
	}
}
