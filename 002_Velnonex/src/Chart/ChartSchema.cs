using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Brarevan.ORT;
using Poderosa.Commands;

using Velnonex.Values;
using Velnonex.Environment;

namespace Velnonex.Chart {
	/// <summary>
	/// 拡張キットの &lt;chart id=".." description=".." unit="daily" scale="1"&gt; 要素。
	/// 子要素は parameter, indicatorDefinition, stickyDefinition, oscillatorGroup, indicator, sticky。
	/// 指標の定義はこのチャートか、同じキットの他のチャートにあるものを名前で引く。
	/// </summary>
	public class ChartSchema : ViewSchemaBase {
		public ORText unit, scale, customCandlePaint, volumeHeight, candleAppearance;
		public ORCollectionMember<IndicatorDefinition> indicatorDefinition = new ORCollectionMember<IndicatorDefinition>();
		public ORCollectionMember<StickyDefinition> stickyDefinition = new ORCollectionMember<StickyDefinition>();
		public ORCollectionMember<OscillatorGroupSchema> oscillatorGroup = new ORCollectionMember<OscillatorGroupSchema>();
		public ORCollectionMember<IndicatorSchema> indicator = new ORCollectionMember<IndicatorSchema>();
		public ORCollectionMember<StickySchema> sticky = new ORCollectionMember<StickySchema>();

		private DynamicPreferenceItemImpl _newsAppearance, _volumeHeightInfo, _candleAppearance;
		private Dictionary<IndicatorSchema, DynamicPreferenceItemImpl> _oscillatorHeightInfo = new Dictionary<IndicatorSchema, DynamicPreferenceItemImpl>();

		/// <summary>
		/// unit: minutely, hourly, daily, weekly, monthly。分足だけがリアルタイムチャート。
		/// </summary>
		public Quote.QuoteUnit ChartUnit {
			get {
				switch (unit.ParseOptionalString("daily")) {
					case "minutely": return Quote.QuoteUnit.Minutely;
					case "hourly": return Quote.QuoteUnit.Hourly;
					case "daily": return Quote.QuoteUnit.Daily;
					case "weekly": return Quote.QuoteUnit.Weekly;
					case "monthly": return Quote.QuoteUnit.Monthly;
					default: throw new FormatException(ORText.FormatMulformedElementMessage(unit, "unit"));
				}
			}
		}
		public string ChartUnitName {
			get {
				switch (ChartUnit) {
					case Quote.QuoteUnit.Minutely: return "分";
					case Quote.QuoteUnit.Hourly: return "時間";
					case Quote.QuoteUnit.Weekly: return "週";
					case Quote.QuoteUnit.Monthly: return "月";
					default: return "日";
				}
			}
		}
		public int ChartScale {
			get {
				return scale.ParseOptionalInt(1);
			}
		}
		public bool IsStaticChart {
			get {
				return ChartUnit!=Quote.QuoteUnit.Minutely;
			}
		}

		public DynamicPreferenceItemImpl NewsAppearance {
			get { return _newsAppearance; }
		}
		public DynamicPreferenceItemImpl VolumeHeightInfo {
			get { return _volumeHeightInfo; }
		}
		public DynamicPreferenceItemImpl CandleAppearance {
			get { return _candleAppearance; }
		}
		//oscillatorGroupを指定しない指標の、領域の高さ
		public Dictionary<IndicatorSchema, DynamicPreferenceItemImpl> OscillatorHeightInfoForImplicitGroup {
			get { return _oscillatorHeightInfo; }
		}

		//ツールバーから開くときは、アクティブなチャートの銘柄か、既定の銘柄で新しいタブに開く
		public override IPoderosaCommand SessionOpenCommand {
			get {
				return new ChartOpenCommand(this, ChartOpenGeneralCommand.GetInitialStock(IsStaticChart), ChartOpenCommand.OpenStyleT.NewTab) { UseTargetSessionStock = true };
			}
		}

		public IndicatorDefinition FindIndicatorDefinition(string name) {
			foreach (ChartSchema c in SchemasToSearch())
				foreach (IndicatorDefinition d in c.indicatorDefinition)
					if (d.id.Value==name)
						return d;
			return null;
		}
		public StickyDefinition FindStickyDefinition(string name) {
			foreach (ChartSchema c in SchemasToSearch())
				foreach (StickyDefinition d in c.stickyDefinition)
					if (d.id.Value==name)
						return d;
			return null;
		}
		private IEnumerable<ChartSchema> SchemasToSearch() {
			yield return this;
			if (Owner!=null)
				foreach (ChartSchema c in Owner.chart)
					yield return c;
		}

		public override void Load() {
			base.Load();
			_newsAppearance = CreatePreference("newsAppearance", "");
			_volumeHeightInfo = CreatePreference("volumeHeight", volumeHeight.ParseOptionalString(""));
			_candleAppearance = CreatePreference("candleAppearance", candleAppearance.ParseOptionalString(Velnonex.Chart.CandleAppearance.Normal.ToString()));
			foreach (OscillatorGroupSchema g in oscillatorGroup)
				g.Load(this);
			for (int i = 0; i < indicator.Count; i++) {
				indicator[i].Load(this, i);
				if (indicator[i].OscillatorGroup==null)
					_oscillatorHeightInfo[indicator[i]] = CreatePreference(indicator[i].PreferenceID + "_height", "");
			}
			foreach (StickySchema s in sticky)
				s.Load(this);
			// ショートカットキーを割り当てられるよう、スキーマごとに開くコマンドを登録する
			if (VelnonexPlugin.Instance!=null)
				new ChartOpenGeneralCommand(FullID, Keys.None, IsStaticChart);
		}

		internal DynamicPreferenceItemImpl CreatePreference(string id, string default_value) {
			DynamicPreferenceItemImpl item = new DynamicPreferenceItemImpl(this, id, default_value);
			VelnonexRoot.ExtensionKitPreference.RegisterItem(item);
			return item;
		}
	}
}
