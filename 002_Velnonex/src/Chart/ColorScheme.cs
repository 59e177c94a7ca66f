namespace Velnonex.Chart {
    /// <summary>
    /// チャートの配色スキームです。
    /// </summary>
	public enum ColorScheme {
        /// <summary>
        /// 背景色が黒の配色です。
        /// </summary>
		Black,
        /// <summary>
        /// 背景色が白の配色です。
        /// </summary>
		White
	}
}
