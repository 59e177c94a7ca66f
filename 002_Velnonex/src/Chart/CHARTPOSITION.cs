namespace Velnonex.Chart {
	/// <summary>
	/// チャートの横方向の位置。ChartSectionInfoのどのセクションの何本目かで表す。
	/// セクションの長さが変わっても同じ足を指し続ける。
	/// </summary>
	public struct CHARTPOSITION {
		private ChartSectionInfo _info;
		private int _sectionIndex; //-1ならEmpty
		private int _position;

		internal CHARTPOSITION(ChartSectionInfo info, int section_index, int position) {
			_info = info;
			_sectionIndex = section_index;
			_position = position;
		}

		public static CHARTPOSITION Empty(ChartSectionInfo info) {
			return new CHARTPOSITION(info, -1, 0);
		}

		public bool IsEmpty {
			get {
				return _info==null || _sectionIndex<0;
			}
		}
		public bool IndicatesData {
			get {
				return !IsEmpty && SectionType==ChartSectionType.Data;
			}
		}
		public ChartSectionType SectionType {
			get {
				return _info.GetTagAt(_sectionIndex).type;
			}
		}
		public int SectionIndex {
			get {
				return _sectionIndex;
			}
		}
		public int PositionInSection {
			get {
				return _position;
			}
		}

		/// <summary>
		/// データセクションならそのデータのインデックス、未来領域ならデータ長+位置。それ以外は-1。
		/// </summary>
		public int ToDataIndex() {
			if (IsEmpty)
				return -1;
			ChartSectionInfo.Tag t = _info.GetTagAt(_sectionIndex);
			if (t.type==ChartSectionType.Data)
				return t.dataIndex + _position;
			if (t.type==ChartSectionType.Forward)
				return _info.GetDataLength() + _position;
			return -1;
		}
		/// <summary>
		/// データの足を指すときだけインデックスを返し、それ以外は-1。
		/// </summary>
		public int ToDataIndexSoft() {
			return IndicatesData? _info.GetTagAt(_sectionIndex).dataIndex + _position : -1;
		}
		public int ToDisplayIndex() {
			return IsEmpty? -1 : _info.GetTagAt(_sectionIndex).displayIndex + _position;
		}
		public ChartSectionType ToChartSectionType() {
			return IsEmpty? ChartSectionType.Space : SectionType;
		}

		public bool FastEq(ref CHARTPOSITION p) {
			return _sectionIndex==p._sectionIndex && _position==p._position && (_sectionIndex<0 || _info==p._info);
		}
	}
}
