/*
 * Caches per-candle values for one chart, indexed by data index: a BV array with one slot per
 * indicator, plus an optional CandleExtraChart and RuntimeStickyLeafList. ExpandSize grows all
 * three lists together, so they always share one Count. This lets each getter treat any index at
 * or past Count as not cached and return null. Clearing works at several levels: everything, one
 * indicator slot across all candles, only the sticky lists, or one candle.
 */
using System;
using System.Collections.Generic;
using Velnonex.Values;
using Velnonex.Charting.Guide;
namespace Velnonex.Chart {
	//それぞれのゴーストがキャッシュするデータ
	//ある適当なCandleDataIndex(=一個のローソク足の位置)に設定された値を保持する
	public class IndicatorValueCache {

		private int _indicatorCount;
		private List<BV[]> _data; //IndicatorDataへの参照
		private List<CandleExtraChart> _extras;
		private List<RuntimeStickyLeafList> _stickies;
		//indicatorCountはmydataの配列の要素数
		public IndicatorValueCache(int ic) {
			_indicatorCount = ic;
			_data = new List<BV[]>(1000);
			_extras = new List<CandleExtraChart>(1000);
			_stickies = new List<RuntimeStickyLeafList>();
		}
		//データがそのデータインデックス位置の値を保持しているならBVを返す
		public BV TryGetValue(int data_index, int indicator_index) {
			if (_data.Count <= data_index) return null; //まだindex未満
			BV[] ary = _data[data_index];
			if (ary == null) return null;
			return ary[indicator_index];
		}
		//そのデータインデックスのデータを設定する
		public void SetValue(int data_index, int indicator_index, BV value) {
			if (_data.Count <= data_index) ExpandSize(data_index + 1); //データサイズを拡張する
			BV[] ary = _data[data_index];
			// The per-candle array is created only on the first write, sized to the indicator
			// count given at construction. For example, SetValue(5, 2, v) on an empty cache pads
			// indices 0–5 with null, then creates the array at index 5 and stores v in slot 2.
			if (ary == null) {
				ary = new BV[_indicatorCount];
				_data[data_index] = ary;
			}
			ary[indicator_index] = value;
		}

		//そのデータインデックスのデータのCandleExtraChart
		public CandleExtraChart TryGetExtra(int data_index) {
			if (_extras.Count <= data_index) return null;
			return _extras[data_index];
		}
		public void SetExtra(int data_index, CandleExtraChart value) {
			if (_extras.Count <= data_index) ExpandSize(data_index + 1);
			_extras[data_index] = value;
		}
		//RuntimeSticky
		public RuntimeStickyLeafList TryGetRuntimeSticky(int data_index) {
			if (_stickies.Count <= data_index) return null;
			return _stickies[data_index];
		}
		public void SetRuntimeSticky(int data_index, RuntimeStickyLeafList value) {
			if (_stickies.Count <= data_index) ExpandSize(data_index + 1); //キャッシュ側の数を合わせる。
			_stickies[data_index] = value;
		}
		//------------------------------------------

		//キャッシュのサイズをcountに一致させる
		//(もしすでにcountより大きいならなにもしない
		private void ExpandSize(int count) {
			// Doubling needs a nonzero starting capacity, which the constructor's 1000 provides;
			// the other two lists are kept at the same capacity.
			while (_data.Capacity < count) {
				_data.Capacity *= 2;
				_extras.Capacity = _data.Capacity;
				_stickies.Capacity = _data.Capacity;
			}
			// Padding all three lists with null keeps their Counts equal, which ClearByDataIndex
			// relies on when it checks only _data.Count.
			while (_data.Count < count) {
				_data.Add(null);
				_extras.Add(null);
				_stickies.Add(null);
			}
		}
		public void Clear() {
			// The arrays stay allocated and only their slots are set to null, while
			// ClearByDataIndex drops the whole array for one candle.
			foreach (BV[] ary in _data) {
				if (ary != null) {
					for (int q = 0; q < ary.Length; q++) ary[q] = null;
				}
			}
			for (int n = 0; n < _extras.Count; n++) {
				_extras[n] = null;
			}
			for (int n = 0; n < _stickies.Count; n++) {
				_stickies[n] = null;
			}
		}
		public void ClearByIndicatorIndex(int index) {
			foreach (BV[] ary in _data) {
				if (ary != null) ary[index] = null;
			}
		}
		public void ClearSticky() {
			for (int n = 0; n < _stickies.Count; n++) {
				_stickies[n] = null;
			}
		}
		public void ClearByDataIndex(int index) {
			if (_data.Count <= index) return;
			_data[index] = null;
			_extras[index] = null;
			_stickies[index] = null;
		}
	}
}
