using System;
using System.Collections.Generic;
using Brarevan.ORT;
using Velnonex.Chart;
using Velnonex.FigureBoard;
using Velnonex.Screening;

namespace Velnonex.Environment {
	/// <summary>
	/// One extension kit file: &lt;tactico-extension id="..." version="1.0"&gt; holding chart,
	/// figureBoard, autotrading, pilotAutotrading, ATEditorIndicator and screening elements. The field names are
	/// the element names.
	/// </summary>
	public class ExtensionKit : OriginReportableObject, IDynamicPreferenceNode {
		public ORText id, version;
		public ChartSchemaCollection chart = new ChartSchemaCollection();
		public FigureBoardSchemaCollection figureBoard = new FigureBoardSchemaCollection();
		public ORCollectionMember<AutoTradingSchema> autotrading = new ORCollectionMember<AutoTradingSchema>();
		public ORCollectionMember<PilotAutoTrading> pilotAutotrading = new ORCollectionMember<PilotAutoTrading>();
		public ORCollectionMember<StEditorIndicatorItem> ATEditorIndicator = new ORCollectionMember<StEditorIndicatorItem>();
		public ORCollectionMember<ScreeningSchema> screening = new ORCollectionMember<ScreeningSchema>();

		private string _fileName;

		public ExtensionKit(string filename) {
			_fileName = filename;
		}

		public string FileName {
			get {
				return _fileName;
			}
		}

		private IEnumerable<ExtensionKitItem> Items {
			get {
				foreach(ChartSchema s in chart) yield return s;
				foreach(FigureBoardSchema s in figureBoard) yield return s;
				foreach(AutoTradingSchema s in autotrading) yield return s;
				foreach(PilotAutoTrading s in pilotAutotrading) yield return s;
				foreach(StEditorIndicatorItem s in ATEditorIndicator) yield return s;
				foreach(ScreeningSchema s in screening) yield return s;
			}
		}

		/// <summary>
		/// Loads every item after the file has been read. An item that fails throws, and the caller
		/// drops the whole kit.
		/// </summary>
		public void Load() {
			foreach(ExtensionKitItem item in Items) {
				item.SetOwner(this);
				item.Load();
			}
		}
		public void Unload() {
			foreach(ExtensionKitItem item in Items)
				item.Unload();
		}

		#region IDynamicPreferenceNode
		public string PreferenceID {
			get {
				return id.Value;
			}
		}
		public IDynamicPreferenceNode ParentNode {
			get {
				return null;
			}
		}
		#endregion
	}
}
