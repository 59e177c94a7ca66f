using System;
using Velnonex.Data;

namespace Velnonex.Ordering {
	public static class OrderingUtil {
		/// <summary>
		/// A response must be exactly one of Succeeded and Failed.
		/// </summary>
		public static void AssertCorrectDataResponseCode(DataResponseCode code) {
			DataResponseCode result = code & DataResponseCode.ResultMask;
			if(result!=DataResponseCode.Succeeded && result!=DataResponseCode.Failed)
				throw new VelnonexException(String.Format("不正な応答コードです: {0}", code));
		}
	}
}
