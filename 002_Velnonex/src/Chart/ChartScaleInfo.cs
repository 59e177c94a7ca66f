using Velnonex.Forms;

namespace Velnonex.Chart {
	/// <summary>
	/// ChartDrawingの目盛。価格・出来高の変換はデータ更新のアニメーション中は前の変換から動いていく。
	/// </summary>
	public class ChartScaleInfo : GraphScaleInfoBase {
		/// <summary>
		/// 最新足の現在値アニメーションに使う値。リアルタイムチャートが更新ごとに書き込む。
		/// </summary>
		public class PriceMoveEffectT {
			public bool available;
			public bool isUptick;
			public int lastPrice;
			public int semiLastPrice;
		}

		private double _maxPrice, _minPrice, _maxVolume;
		private GraphScaleUnit _priceScaleUnit, _volumeScaleUnit;
		private LinearTranslator _priceTranslator, _volumeTranslator;
		private LinearTranslatorAnimation _priceAnimation, _volumeAnimation;
		private LinearTranslator[] _oscillatorTranslators;
		private PriceMoveEffectT _priceMoveEffect;

		public ChartScaleInfo(ChartDrawing drawing) : base(drawing) {
			_priceAnimation = new LinearTranslatorAnimation(this);
			_volumeAnimation = new LinearTranslatorAnimation(this);
			_oscillatorTranslators = new LinearTranslator[0];
			_priceMoveEffect = new PriceMoveEffectT();
		}

		public double MaxPrice {
			get { return _maxPrice; }
		}
		public double MinPrice {
			get { return _minPrice; }
		}
		public double MaxVolume {
			get { return _maxVolume; }
		}
		public GraphScaleUnit PriceScaleUnit {
			get { return _priceScaleUnit; }
		}
		public GraphScaleUnit VolumeScaleUnit {
			get { return _volumeScaleUnit; }
		}
		//目盛が作れないときはnull
		public LinearTranslator PriceTranslator {
			get { return _priceTranslator==null? null : _priceAnimation.CurrentTranslator; }
		}
		public LinearTranslator VolumeTranslator {
			get { return _volumeTranslator==null? null : _volumeAnimation.CurrentTranslator; }
		}
		public LinearTranslator[] OscillatorTranslators {
			get { return _oscillatorTranslators; }
		}
		public PriceMoveEffectT PriceMoveEffect {
			get { return _priceMoveEffect; }
		}

		public void AdjustOscillatorGroupCount(int count) {
			if (_oscillatorTranslators.Length!=count)
				_oscillatorTranslators = new LinearTranslator[count];
		}

		public void SetPriceRange(double max_price, double min_price, double max_volume) {
			_maxPrice = max_price;
			_minPrice = min_price;
			_maxVolume = max_volume;
		}

		public void UpdateScale(GraphScaleUnit price_unit, GraphScaleUnit volume_unit, LinearTranslator price_tr, LinearTranslator volume_tr, GraphUpdateReason reason) {
			_priceScaleUnit = price_unit;
			_volumeScaleUnit = volume_unit;
			_priceTranslator = price_tr;
			_volumeTranslator = volume_tr;
			if (price_tr!=null)
				_priceAnimation.Update(price_tr);
			if (volume_tr!=null)
				_volumeAnimation.Update(volume_tr);
		}

		public override void BeginDataUpdate() {
			_priceAnimation.BeginDataUpdate();
			_volumeAnimation.BeginDataUpdate();
		}
	}
}
