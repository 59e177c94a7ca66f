using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Brarevan.ORT;
using Velnonex.Chart;
using Velnonex.FigureBoard;
using Velnonex.Screening;

namespace Velnonex.Environment {
	/// <summary>
	/// The loaded extension kits and the lookups of their schemas. Kits may be added from the
	/// loader's pool thread.
	/// </summary>
	public class SchemaRoot {
		private List<ExtensionKit> _kits;
		private ExtensionKit _guiEditKit;
		private ORTypeInfo _extensionKitSchema;

		public SchemaRoot() {
			_kits = new List<ExtensionKit>();
		}

		public SchemaRoot CreateNewRoot() {
			return new SchemaRoot();
		}

		/// <summary>
		/// How the reader maps a kit file onto ExtensionKit and the element types under it.
		/// </summary>
		public ORTypeInfo ExtensionKitSchema {
			get {
				if(_extensionKitSchema==null)
					_extensionKitSchema = AddType(new ORTypeInfoCollection(), typeof(ExtensionKit), new List<Type>());
				return _extensionKitSchema;
			}
		}

		// Element types are added before the types that hold them, as ORTypeInfo needs.
		private static ORTypeInfo AddType(ORTypeInfoCollection c, Type t, List<Type> visiting) {
			ORTypeInfo info = c.Find(t);
			if(info!=null || visiting.Contains(t))
				return info;
			visiting.Add(t);
			foreach(FieldInfo f in t.GetFields()) {
				Type e = null;
				foreach(Type i in f.FieldType.GetInterfaces()) {
					if(i.IsGenericType && i.GetGenericTypeDefinition()==typeof(IORCollectionMemberT<>))
						e = i.GetGenericArguments()[0];
				}
				if(e==null && typeof(OriginReportableObject).IsAssignableFrom(f.FieldType))
					e = f.FieldType;
				if(e!=null)
					AddType(c, e, visiting);
			}
			return c.Add(t);
		}

		public void Unload() {
			lock(_kits) {
				foreach(ExtensionKit k in _kits)
					k.Unload();
				_kits.Clear();
				_guiEditKit = null;
			}
		}

		public void AddFixedExtensionKit(ExtensionKit kit) {
			lock(_kits) {
				_kits.Add(kit);
			}
		}
		public void RemoveExtensionKitDirect(ExtensionKit kit) {
			lock(_kits) {
				_kits.Remove(kit);
				if(_guiEditKit==kit)
					_guiEditKit = null;
			}
		}
		public IEnumerable<ExtensionKit> EnumExtensionKits() {
			lock(_kits) {
				return _kits.ToArray();
			}
		}

		/// <summary>
		/// The kit with id "strategy_editor", which the strategy editor writes into.
		/// </summary>
		public ExtensionKit GUIEditExtensionKit {
			get {
				return _guiEditKit;
			}
		}
		public void SetGUIEditExtensionKit(ExtensionKit kit) {
			_guiEditKit = kit;
		}

		public void CollectStaticChartSchema(IList list) {
			CollectChartSchema(list, true);
		}
		public void CollectRealTimeChartSchema(IList list) {
			CollectChartSchema(list, false);
		}
		private void CollectChartSchema(IList list, bool static_chart) {
			foreach(ExtensionKit k in EnumExtensionKits()) {
				foreach(ChartSchema s in k.chart) {
					if(s.IsStaticChart==static_chart)
						list.Add(s);
				}
			}
		}
		public void CollectFigureBoardSchema(IList list) {
			foreach(ExtensionKit k in EnumExtensionKits()) {
				foreach(FigureBoardSchema s in k.figureBoard)
					list.Add(s);
			}
		}

		/// <summary>
		/// By full ID ("kitID.schemaID"); null when there is none.
		/// </summary>
		public ChartSchema FindStaticChartSchema(string fullID) {
			return FindChartSchema(fullID, true);
		}
		public ChartSchema FindRealTimeChartSchema(string fullID) {
			return FindChartSchema(fullID, false);
		}
		private ChartSchema FindChartSchema(string fullID, bool static_chart) {
			foreach(ExtensionKit k in EnumExtensionKits()) {
				foreach(ChartSchema s in k.chart) {
					if(s.IsStaticChart==static_chart && s.FullID==fullID)
						return s;
				}
			}
			return null;
		}

		/// <summary>
		/// id is looked up in the owner kit first, then as a full ID in every kit.
		/// </summary>
		public AutoTradingSchema FindAutoTradingSchema(ExtensionKit owner, string id) {
			if(owner!=null) {
				foreach(AutoTradingSchema s in owner.autotrading) {
					if(s.id.Value==id)
						return s;
				}
			}
			foreach(ExtensionKit k in EnumExtensionKits()) {
				foreach(AutoTradingSchema s in k.autotrading) {
					if(s.FullID==id)
						return s;
				}
			}
			return null;
		}
	}
}
