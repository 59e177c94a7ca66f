/*
 * Holds every known stock profile in a list ordered by ordinal Code comparison and looks codes up
 * by binary search, sorting lazily whenever an Add has left the list dirty. The global subclass
 * adds cached subsets of derivatives, custom market indices and currencies, which it rebuilds
 * inside its Sort override, so any read that first checks the dirty flag sees fresh subsets. It
 * also adds closed Nikkei futures after registration and steps to neighbouring stocks for
 * next/previous navigation, using numeric codes, currency order or the built-in index enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Brarevan;
using Brarevan.Collections;

namespace Velnonex.Data {
	/// <summary>
	/// Keeps profiles in ordinal order of Code, with sorting deferred. Add marks the list dirty
	/// when an item arrives out of order (always for GlobalStockCollection, whose subsets are
	/// rebuilt on sort), and each ordered read sorts first.
	/// </summary>
	public class StockProfileCollection : IEnumerable<AbstractStockProfile> {
		//もしdirtyだったらsortしてからアクセスするのを忘れない
		protected bool _dirty;
		protected List<AbstractStockProfile> _data;

		public StockProfileCollection() {
			_data = new List<AbstractStockProfile>();
			_dirty = false;
		}

		public void Clear() {
			_data.Clear();
		}
		/// <summary>
		/// Example: with last code "7203", adding "1301" sets dirty, while adding "8001" does not.
		/// Once dirty, the comparison is skipped until a sort clears the flag.
		/// </summary>
		public void Add(AbstractStockProfile stock) {
			if (!_dirty && _data.Count>0)
				_dirty = _data[_data.Count - 1].Code.CompareTo(stock.Code) > 0;
			_data.Add(stock);
			if (this is GlobalStockCollection) _dirty = true; //サブセットを作り直すため
		}
		public void Remove(AbstractStockProfile stock) {
			//注意：_dirty分岐させたまま
			_data.Remove(stock);
		}
		/// <summary>
		/// Reads by raw index without sorting first, so positions follow the current order, which
		/// may be unsorted after Add.
		/// </summary>
		public AbstractStockProfile GetAt(int index) {
			return _data[index];
		}

		public AbstractStockProfile LastStock {
			get {
				if (_dirty) Sort();
				return _data.Count == 0 ? null : _data[_data.Count - 1];
			}
		}
		/// <summary>
		/// Walks backwards from the highest code and returns the first BasicStockProfile, skipping
		/// other profile kinds; returns null when none exists.
		/// </summary>
		public BasicStockProfile LastBasicStock {
			get {
				if (_dirty) Sort();
				for (int i = _data.Count - 1; i >= 0; i--) {
					BasicStockProfile b = _data[i] as BasicStockProfile;
					if (b != null)
						return b;
				}
				return null;
			}
		}

		public int Count {
			get { return _data.Count; }
		}

		#region IEnumerable<AbstractStockProfile> メンバ
		public IEnumerator GetEnumerator() {
			if (_dirty) Sort();
			return _data.GetEnumerator();
		}
		IEnumerator<AbstractStockProfile> IEnumerable<AbstractStockProfile>.GetEnumerator() {
			if (_dirty) Sort();
			return _data.GetEnumerator();
		}
		#endregion

		/// <summary>
		/// Binary search needs the ordinal order that Sort establishes, hence the sort first;
		/// returns null when the code is absent.
		/// </summary>
		public AbstractStockProfile FindExact(string code) {
			if (_dirty)
				Sort();
			int pos = BinarySearch<AbstractStockProfile, string>.FindExact(_data, code, comparator);
			return pos != -1 ? _data[pos] : null;
		}
		/// <summary>
		/// Returns a position from the lower-bound search rather than requiring an exact match.
		/// </summary>
		public int SearchDictionary(string code) {
			if (_dirty)
				Sort();
			return BinarySearch<AbstractStockProfile,string>.FindLowerBound(_data, code, comparator);
		}
		protected virtual void Sort() {
			_data.Sort(delegate(AbstractStockProfile s1, AbstractStockProfile s2) {
				return String.CompareOrdinal(s1.Code, s2.Code);
			});
			_dirty = false;
		}


		/// <summary>
		/// Ordinal comparison matches the order Sort produces, which the binary searches depend on.
		/// </summary>
		private static BinarySearch<AbstractStockProfile, string>.Comparator comparator = delegate(AbstractStockProfile stock, string key) {
			return String.CompareOrdinal(stock.Code, key);
		};
	}

	public class GlobalStockCollection : StockProfileCollection {
		//Chartバージョンしか使わないケースが多いので、サブセットを作っておく
		private List<DerivativeStockProfile> _derivatives;

		private List<MarketIndex> _customMarketIndices;
		private List<BasicStockProfile> _currencies;

		private DerivativeStockProfile _currentLarge, _currentMini;

		public GlobalStockCollection()
			: base() {
			_derivatives = new List<DerivativeStockProfile>();
			_customMarketIndices = new List<MarketIndex>();
			_currencies = new List<BasicStockProfile>();
		}

		public DerivativeStockProfile CurrentLarge {
			get { return _currentLarge; }
		}
		public DerivativeStockProfile CurrentMini {
			get { return _currentMini; }
		}

		public bool CurrenciesExist {
			get { if (_dirty) Sort(); return _currencies.Count > 0; }
		}

		/// <summary>
		/// Only in the HatchukunTX edition: adds the two concatenated future series, then sorts so
		/// that _currentLarge is set from the data, which the next lines rely on. It then walks
		/// back ConcatinateFutureCount contract months from the current large future and adds six
		/// closed futures per month (two brands times three evening-session modes). Each Add leaves
		/// the collection dirty, so the subsets are rebuilt on the next read.
		/// </summary>
		public void AfterRegistrationAction() {
			if (VelnonexVersionInfo.EDITION == VelnonexEditions.HatchukunTX) {
				this.Add(DerivativeStockProfile.CreateConcatinatedElements(DerivativeStockProfile.BrandT.NikkeiFuture));
				this.Add(DerivativeStockProfile.CreateConcatinatedElements(DerivativeStockProfile.BrandT.NikkeiFutureMini));
				this.Sort();
				int concatinates = VelnonexRoot.FixedPreferences.Chart.ConcatinateFutureCount;
				int year, month;
				_currentLarge.GetYearMonth(out year, out month);
				for (int k = 0; k < concatinates; k++) {
					MarketUtil.GetPrevFutureGengetsu(ref year, ref month);
					this.Add(DerivativeStockProfile.CreateClosedFuture(DerivativeStockProfile.BrandT.NikkeiFuture, year, month, EveningSessionAware.Preference));
					this.Add(DerivativeStockProfile.CreateClosedFuture(DerivativeStockProfile.BrandT.NikkeiFuture, year, month, EveningSessionAware.Daytime));
					this.Add(DerivativeStockProfile.CreateClosedFuture(DerivativeStockProfile.BrandT.NikkeiFuture, year, month, EveningSessionAware.Default));
					this.Add(DerivativeStockProfile.CreateClosedFuture(DerivativeStockProfile.BrandT.NikkeiFutureMini, year, month, EveningSessionAware.Preference));
					this.Add(DerivativeStockProfile.CreateClosedFuture(DerivativeStockProfile.BrandT.NikkeiFutureMini, year, month, EveningSessionAware.Daytime));
					this.Add(DerivativeStockProfile.CreateClosedFuture(DerivativeStockProfile.BrandT.NikkeiFutureMini, year, month, EveningSessionAware.Default));
				}
			}
		}

		public DerivativeStockProfile FindDerivativeStockProfile(string code, bool includes_hidden_stocks) {
			return FindDerivativeStockProfileInternal(code, includes_hidden_stocks, false, EveningSessionAware.Preference);
		}
		public DerivativeStockProfile FindDerivativeStockProfile(string code, bool includes_hidden_stocks, EveningSessionAware evening) {
			return FindDerivativeStockProfileInternal(code, includes_hidden_stocks, true, evening);
		}
		/// <summary>
		/// Linear scan over the derivative subset. A match on either Code or CodeForDataSource
		/// counts, and hidden entries are skipped unless requested. The evening mode is compared
		/// only in the overload that passes one.
		/// </summary>
		private DerivativeStockProfile FindDerivativeStockProfileInternal(string code, bool includes_hidden_stocks, bool check_evening, EveningSessionAware evening) {
			if (_dirty) Sort();
			foreach (DerivativeStockProfile d in _derivatives) {
				if ((includes_hidden_stocks || 0 == (d.Flags & StockProfileFlags.Hidden)) && (!check_evening || d.EveningSessionAware == evening)) {
					if (d.Code == code || d.CodeForDataSource() == code)
						return d;
				}
			}
			return null;
		}

		public IEnumerable<DerivativeStockProfile> Derivatives {
			get {
				if (_dirty) Sort();
				return _derivatives;
			}
		}
		public IEnumerable<MarketIndex> CustomMarketIndices {
			get {
				if (_dirty) Sort();
				return _customMarketIndices;
			}
		}
		public IEnumerable<BasicStockProfile> Currencies {
			get {
				if (_dirty) Sort();
				return _currencies;
			}
		}

		/// <summary>
		/// The early return stops repeated calls from rebuilding the subsets; base.Sort runs last
		/// and clears _dirty. Hidden derivatives and those with an empty data-source code still
		/// join _derivatives but cannot become current. A contract replaces the held current one
		/// when IsPrecedingTo says the held one comes before it.
		/// </summary>
		protected override void Sort() {
			if (!_dirty) return;
			_derivatives.Clear();
			_currencies.Clear();
			_customMarketIndices.Clear();
			foreach (AbstractStockProfile s in this._data) {
				DerivativeStockProfile d = s as DerivativeStockProfile;
				if (d != null) {
					_derivatives.Add(d);
					if ((d.Flags & StockProfileFlags.Hidden) != 0 || d.CodeForDataSource().Length == 0) continue; //このコードは今後あるかどうか不明(今のところない)。
					if (d.Brand == DerivativeStockProfile.BrandT.NikkeiFuture && (_currentLarge == null || _currentLarge.IsPrecedingTo(d)))
						_currentLarge = d;
					if (d.Brand == DerivativeStockProfile.BrandT.NikkeiFutureMini && (_currentMini == null || _currentMini.IsPrecedingTo(d)))
						_currentMini = d;
				}
				MarketIndex mi = s as MarketIndex;
				if (mi != null && MarketIndex.Builtins.Custom == mi.EnumCode)
					_customMarketIndices.Add(mi);
				BasicStockProfile b = s as BasicStockProfile;
				if (b != null && 0 != (b.Flags & StockProfileFlags.Currency))
					_currencies.Add(b);
			}
			base.Sort();
		}

		//ctrl+up/downや データ -> 切替　のために
		//このあたりまでChartに具体化される
		public AbstractStockProfile GetNextStock(AbstractStockProfile p) {
			if (_dirty) Sort();
			if (p.IsCurrency) {
				// Wraps around: the last currency is followed by the first.
				int index = this._currencies.IndexOf((BasicStockProfile)p) + 1;
				if (index == _currencies.Count) index = 0;
				return _currencies[index];
			} else if (p is BasicStockProfile) {
				// Numeric codes step upward until FindExact finds a profile. For example, from
				// 9999 the code "10000" is tried once, then the search restarts at 1000.
				// Non-numeric codes return null.
				int code;
				if (!int.TryParse(p.Code, out code)) return null;
				code++;
				while (true) {
					p = FindExact(code.ToString());
					if (p != null) return p;
					code++;
					if (code >= 10000) code = 1000;
				}
			} else if (p is MarketIndex) {
				MarketIndex mi = (MarketIndex)p;
				MarketIndex.Builtins e = mi.EnumCode;
				// Custom indices follow their list order, and after the last one navigation
				// returns to NK225.
				if (e == MarketIndex.Builtins.Custom) {
					int index = this._customMarketIndices.IndexOf(mi);
					index++;
					return index == _customMarketIndices.Count ? FindExact(MarketIndex.Builtins.NK225.ToString()) : _customMarketIndices[index];
				} else {
					// Built-in indices advance through the enum, skipping values with no
					// registered profile. JASDAQ is treated as the last built-in, so from it
					// navigation moves to the first custom index, or to NK225 when there are none.
					do {
						if (e == MarketIndex.Builtins.JASDAQ) //上の分岐より前の要素を渡している場合
							return _customMarketIndices.Count == 0 ? FindExact(MarketIndex.Builtins.NK225.ToString()) : _customMarketIndices[0];
						e++;
						p = FindExact(e.ToString());
					} while (p == null);
					return p;
				}
			}
			return null;
		}

		//ctrl+up/downや データ -> 切替　のために
		public AbstractStockProfile GetPrevStock(AbstractStockProfile p) {
			if (_dirty) Sort();
			if (p.IsCurrency) {
				// Wraps: before the first currency comes the last.
				int index = this._currencies.IndexOf((BasicStockProfile)p) - 1;
				if (index == -1) index = _currencies.Count - 1;
				return _currencies[index];
			} else if (p is BasicStockProfile) {
				int code;
				if (!int.TryParse(p.Code, out code)) return null;
				// Mirrors the forward search: from 1000 the code "999" is tried once, then the
				// search continues downward from 9999.
				code--;
				while (true) {
					p = FindExact(code.ToString());
					if (null != p) return p;
					code--;
					if (code <= 999) code = 9999;
				}
			} else if (p is MarketIndex) {
				MarketIndex mi = (MarketIndex)p;
				MarketIndex.Builtins e = mi.EnumCode;
				if (e == MarketIndex.Builtins.Custom) {
					int index = this._customMarketIndices.IndexOf(mi);
					index--;
					return index == -1 ? FindExact(MarketIndex.Builtins.NK225.ToString()) : _customMarketIndices[index];
				} else {
					// From NK225 it goes to the last custom index. With none, e becomes END+1, so
					// the decrement starts the search at END and walks down past unregistered
					// values.
					do {
						if (e == MarketIndex.Builtins.NK225) { //上の分岐より前の要素を渡している場合
							if (_customMarketIndices.Count > 0) return _customMarketIndices[_customMarketIndices.Count - 1];
							e = MarketIndex.Builtins.END + 1; //カスタム指数がなければ最後の組込み指数から
						}
						e--;
						p = FindExact(e.ToString());
					} while (p == null);
					return p;
				}
			}
			return null;
		}
	}
}
