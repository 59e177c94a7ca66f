/*
 * Wraps one Stock as a bookmark item. Its profile code is the Key used for saving and late
 * binding, and FormatName shows the code, a space, then the name.
 */
using System;
using System.Windows.Forms;
using Poderosa;
using Velnonex.Data;

namespace Velnonex.Bookmark {
	public class StockBookmark : IBookmarkItem, IAdaptable {
		private Stock _stock;
		public StockBookmark(Stock s) {
			_stock = s;
		}

		public string FormatName() {
			return String.Format("{0} {1}", _stock.Profile.Code, _stock.Profile.Name);
		}

		public IAdaptable Value {
			get {
				return _stock;
			}
		}

		public Stock Stock {
			get {
				return _stock;
			}
		}

		public string Key {
			get {
				return _stock.Profile.Code;
			}
		}

		public IAdaptable GetAdapter(Type adapter) {
			return BUtil.DefaultGetAdapter(this, adapter);
		}

	}
}
