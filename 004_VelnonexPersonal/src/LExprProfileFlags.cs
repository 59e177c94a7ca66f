using System;
using Velnonex.Data;

namespace Velnonex.Personal {
	/// <summary>
	/// 日足ファイル読み込み時に参照する銘柄フラグ。StockProfileFlagsの値として使う。
	/// </summary>
	internal static class LExprProfileFlags {
		//立っていれば出来高0の日(売買のない日)を前日終値で埋める補正をしない
		public const StockProfileFlags _IGNORE_ADJUST_HIDDEN_SECTON = (StockProfileFlags)0x80000;
	}
}
