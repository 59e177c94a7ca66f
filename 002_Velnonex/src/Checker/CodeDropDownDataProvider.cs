using System;
using System.Collections.Generic;

using Velnonex.Data;

namespace Velnonex.Checker {
	/// <summary>
	/// 銘柄コード入力ボックスの候補。コードの前方一致か名前の部分一致で引く。
	/// ForDailyなら日足データを開ける銘柄だけにする。
	/// </summary>
	public class CodeDropDownDataProvider {
		public bool ForDaily { get; set; }

		//ボックスに表示する形 "コード 名前"
		public static string DefaultFormat(AbstractStockProfile profile) {
			return String.Format("{0} {1}", profile.Code, profile.Name);
		}

		public List<AbstractStockProfile> FindCandidates(string text, int max) {
			List<AbstractStockProfile> r = new List<AbstractStockProfile>();
			text = text.Trim();
			if (text.Length==0)
				return r;
			foreach (AbstractStockProfile p in VelnonexRoot.GlobalStockCollection) {
				if (!p.Code.StartsWith(text, StringComparison.OrdinalIgnoreCase) && p.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase)<0)
					continue;
				if (ForDaily && (p.Primary==null || !VelnonexRoot.DateBasedQuoteProvider.CanOpenDailyData(p.Primary)))
					continue;
				r.Add(p);
				if (r.Count>=max)
					break;
			}
			return r;
		}

		/// <summary>
		/// 入力を一つの銘柄に決める。コードの完全一致、"コード 名前"の形、候補が一つだけ、の順。決まらなければnull。
		/// </summary>
		public AbstractStockProfile Resolve(string text) {
			text = text.Trim();
			int sp = text.IndexOf(' ');
			AbstractStockProfile p = VelnonexRoot.GlobalStockCollection.FindExact(sp<0? text : text.Substring(0, sp));
			if (p!=null)
				return p;
			List<AbstractStockProfile> c = FindCandidates(text, 2);
			return c.Count==1? c[0] : null;
		}
	}
}
