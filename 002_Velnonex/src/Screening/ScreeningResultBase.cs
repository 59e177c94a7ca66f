using System;
using System.Collections.Generic;
using Velnonex.Data;

namespace Velnonex.Screening {
	/// <summary>
	/// 結果の行の集まりと、実行から外れた銘柄の一覧。
	/// </summary>
	public abstract class ScreeningResultBase<T> where T : ScreeningResultItemBase {
		private List<T> _items;
		private List<AbstractStockProfile> _insufficientDataStocks;
		private List<AbstractStockProfile> _filteredStocks;
		private List<AbstractStockProfile> _errorStocks;

		public ScreeningResultBase() {
			_items = new List<T>();
			_insufficientDataStocks = new List<AbstractStockProfile>();
			_filteredStocks = new List<AbstractStockProfile>();
			_errorStocks = new List<AbstractStockProfile>();
		}

		public virtual void AddResult(T item) {
			_items.Add(item);
		}

		protected abstract Comparison<T> GetSortComparison();

		/// <summary>
		/// 比較が決まっていなければ並べ替えない。
		/// </summary>
		public void Sort() {
			Comparison<T> c = GetSortComparison();
			if(c!=null)
				_items.Sort(c);
		}

		public int Count {
			get {
				return _items.Count;
			}
		}

		public T this[int index] {
			get {
				return _items[index];
			}
		}

		public void SetExcludedStocks(List<AbstractStockProfile> insufficientData, List<AbstractStockProfile> filtered, List<AbstractStockProfile> error) {
			_insufficientDataStocks = new List<AbstractStockProfile>(insufficientData);
			_filteredStocks = new List<AbstractStockProfile>(filtered);
			_errorStocks = new List<AbstractStockProfile>(error);
		}

		public List<AbstractStockProfile> InsufficientDataStocks {
			get {
				return _insufficientDataStocks;
			}
		}
		public List<AbstractStockProfile> FilteredStocks {
			get {
				return _filteredStocks;
			}
		}
		public List<AbstractStockProfile> ErrorStocks {
			get {
				return _errorStocks;
			}
		}
	}
}
