/*
 * Three stock containers share a count-and-enumerate base: a hash keyed by Code, a list that can
 * be built lazily from a code string by looking each code up in the global collection, and a fixed
 * one-item holder with its own enumerator. A plain record pairs a caption with a profile list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Poderosa.Util.Collections;
using Brarevan;

namespace Velnonex.Data {
	public abstract class ListedStockCollection : IEnumerable {
		public abstract int Count { get; }
		public abstract IEnumerator GetEnumerator();
	}
	public class HashListedStockCollection : ListedStockCollection {
		private TypedHashtable<string, AbstractStockProfile> _data;
		public HashListedStockCollection(): base() {
			_data = new TypedHashtable<string, AbstractStockProfile>();
		}

		public override int Count {
			get { return _data.Count; }
		}
		public void Append(AbstractStockProfile stock) {
			// Keyed by Code, so adding a second profile with the same code replaces the first and
			// leaves Count unchanged.
			_data[stock.Code] = stock;
		}
		public void Clear() {
			_data.Clear();
		}
		public AbstractStockProfile Find(string code) {
			return _data[code];
		}

		public override IEnumerator GetEnumerator() {
			return _data.Values.GetEnumerator();
		}
	}

	public class ListListedStockCollection : ListedStockCollection {
		//遅延初期化
		private  string _stringFormat;
		private List<Stock> _stocks;

		public ListListedStockCollection(string format): base() {
			_stringFormat = format;
		}
		public ListListedStockCollection() : base() {
			_stocks = new List<Stock>();
		}

		/// <summary>
		/// Splits on spaces and commas and drops empty entries, so "1301, 7203" yields two codes.
		/// Each code is resolved to its profile's Primary stock, and an unknown code throws.
		/// </summary>
		private void Bind() {
			_stocks = new List<Stock>();
			string[] codes = _stringFormat.Split(new char[]{' ',','}, StringSplitOptions.RemoveEmptyEntries);
			foreach(string code in codes) {
				AbstractStockProfile sp = VelnonexRoot.GlobalStockCollection.FindExact(code);
				if (sp==null) throw new VelnonexException(String.Format("コード{0}の銘柄が見つかりません", code));
				_stocks.Add(sp.Primary);
			}
		}
		public void Add(Stock stock) {
			CheckBind();
			_stocks.Add(stock);
		}
		
		/// <summary>
		/// Only the format-string constructor leaves _stocks null, so every public member calls
		/// this before touching the list.
		/// </summary>
		private void CheckBind() {
			if (_stocks==null)
				Bind();
		}

		public override int Count {
			get {
				CheckBind();
				return _stocks.Count;
			}
		}

		public override IEnumerator GetEnumerator() {
			CheckBind();
			return _stocks.GetEnumerator();
		}
		public Stock[] ToArray() {
			CheckBind();
			return _stocks.ToArray();
		}
	}

	public class SingleListedStockCollection : ListedStockCollection {
		private Stock _stock;
		public SingleListedStockCollection(Stock stock) {
			_stock = stock;
		}
		public override int Count {
			get { return 1; }
		}

		public override IEnumerator GetEnumerator() {
			return new E(this);
		}
		public Stock Content {
			get{ return _stock; }
			set { _stock = value; }
		}
		/// <summary>
		/// Yields the single stock once: MoveNext returns true on the first call and false
		/// afterwards until Reset.
		/// </summary>
		private class E : IEnumerator {
			private SingleListedStockCollection _parent;
			private bool _moved;
			public E(SingleListedStockCollection parent) {
				_parent = parent;
			}

			public object Current {
				get { return _parent._stock; }
			}
			public bool MoveNext() {
				if (_moved) return false;
				else {
					_moved = true;
					return true;
				}
			}
			public void Reset() {
				_moved = false;
			}
		}
	}

	public class StockProfileListWithCaption {
		public string caption;
		public List<AbstractStockProfile> stocks;
	}
}
