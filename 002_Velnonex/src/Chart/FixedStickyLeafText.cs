using Velnonex.Environment;

namespace Velnonex.Chart {
	/// <summary>
	/// 決まった文字列だけの付箋の中身。取得待ちがないので最初からComplete。
	/// </summary>
	public class FixedStickyLeafText : IRuntimeStickyLeafContentIdentifier {
		private string _text;

		public FixedStickyLeafText(string text) {
			_text = text;
		}
		public VelnonexDocumentStatus Status {
			get { return VelnonexDocumentStatus.Complete; }
		}
		public string TitleText {
			get { return _text; }
		}
		public string BodyText {
			get { return ""; }
		}
	}
}
