using System;
using Brarevan.ORT;
using Velnonex.Values;

namespace Velnonex.Screening {
	/// <summary>
	/// 結果の列の数値の書式。format属性の.NETの数値書式文字列("F1", "#,##0", "0.0%"など)で、空なら既定の書式。
	/// </summary>
	public class NumberFormatter {
		private string _format;

		public NumberFormatter(string format) {
			_format = format;
		}

		public string FormatString {
			get {
				return _format;
			}
		}

		/// <summary>
		/// 省略されているか書式として使えなければfallbackを返す。
		/// </summary>
		public static NumberFormatter Parse(ORText text, NumberFormatter fallback) {
			if(text.IsOmitted)
				return fallback;
			string f = text.Value.Trim();
			try {
				1.5.ToString(f);
				1.ToString(f);
			}
			catch(FormatException) {
				return fallback;
			}
			return new NumberFormatter(f);
		}

		/// <summary>
		/// 既定の書式では整数はそのまま、小数は小数点以下2桁。nilは"-"。
		/// </summary>
		public string Format(BV value) {
			if(value==null || value.IsNil)
				return "-";
			BInt i = value as BInt;
			if(i!=null)
				return _format.Length==0? i.Value.ToString() : i.Value.ToString(_format);
			BDouble d = value as BDouble;
			if(d!=null)
				return Format(d.Value);
			return "-";
		}

		public string Format(double value) {
			return value.ToString(_format.Length==0? "F2" : _format);
		}
	}
}
