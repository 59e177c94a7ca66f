using System.Collections.Generic;

namespace Velnonex.Chart {
	/// <summary>
	/// チャートの横軸の構成。データ、スペース(場の切れ目)、未来領域のセクションを順に並べる。
	/// 表示インデックスは全セクションを通した通し番号、データインデックスはデータセクションだけの通し番号。
	/// </summary>
	public class ChartSectionInfo {
		public class Tag {
			public ChartSectionType type;
			public int index;		//セクションの番号
			public int length;
			public int dataIndex;	//このセクション先頭のデータインデックス(データセクション以外は直前までのデータ長)
			public int displayIndex;	//このセクション先頭の表示インデックス
		}

		private List<Tag> _tags;

		public static ChartSectionInfo Empty {
			get {
				return new ChartSectionInfo(new ChartSectionType[0], new int[0]);
			}
		}

		public ChartSectionInfo(ChartSectionType type, int length) : this(new ChartSectionType[] { type }, new int[] { length }) {
		}
		public ChartSectionInfo(ChartSectionType[] types, int[] lengths) {
			_tags = new List<Tag>();
			for (int i = 0; i < types.Length; i++)
				_tags.Add(new Tag() { type = types[i], index = i, length = lengths[i] });
			Recalc();
		}

		private void Recalc() {
			int data = 0, display = 0;
			foreach (Tag t in _tags) {
				t.dataIndex = data;
				t.displayIndex = display;
				if (t.type==ChartSectionType.Data)
					data += t.length;
				display += t.length;
			}
		}

		public bool IsEmpty {
			get {
				return GetDisplayLength()==0;
			}
		}
		public int DataSectionCount {
			get {
				return _tags.FindAll(t => t.type==ChartSectionType.Data).Count;
			}
		}
		public Tag FirstData {
			get {
				return _tags.Find(t => t.type==ChartSectionType.Data);
			}
		}
		public Tag LastData {
			get {
				return _tags.FindLast(t => t.type==ChartSectionType.Data);
			}
		}
		public Tag GetTagAt(int index) {
			return _tags[index];
		}

		public CHARTPOSITION FirstPosition {
			get {
				return GetChartPosition(0);
			}
		}
		public CHARTPOSITION LastPosition {
			get {
				return GetChartPosition(GetDisplayLength() - 1);
			}
		}

		/// <summary>
		/// 範囲外ならEmptyを返す
		/// </summary>
		public CHARTPOSITION GetChartPosition(int display_index) {
			foreach (Tag t in _tags) {
				if (t.displayIndex<=display_index && display_index<t.displayIndex + t.length)
					return new CHARTPOSITION(this, t.index, display_index - t.displayIndex);
			}
			return CHARTPOSITION.Empty(this);
		}
		public CHARTPOSITION GetChartPositionByData(int data_index) {
			foreach (Tag t in _tags) {
				if (t.type==ChartSectionType.Data && t.dataIndex<=data_index && data_index<t.dataIndex + t.length)
					return new CHARTPOSITION(this, t.index, data_index - t.dataIndex);
			}
			return CHARTPOSITION.Empty(this);
		}

		public int GetDataLength() {
			int r = 0;
			foreach (Tag t in _tags)
				if (t.type==ChartSectionType.Data)
					r += t.length;
			return r;
		}
		public int GetDisplayLength() {
			int r = 0;
			foreach (Tag t in _tags)
				r += t.length;
			return r;
		}

		public void UpdateLength(int section_index, int length) {
			_tags[section_index].length = length;
			Recalc();
		}
		public void AppendLast(ChartSectionType type, int length) {
			_tags.Add(new Tag() { type = type, index = _tags.Count, length = length });
			Recalc();
		}

		/// <summary>
		/// 一つ前(左)の位置へ。先頭ならfalseでposはそのまま。
		/// </summary>
		public bool MovePrev(ref CHARTPOSITION pos) {
			int d = pos.ToDisplayIndex();
			if (d<=0)
				return false;
			pos = GetChartPosition(d - 1);
			return true;
		}
		/// <summary>
		/// 一つ後(右)の位置へ。末尾を越えるとEmptyになりfalseを返す。
		/// </summary>
		public bool MoveNext(ref CHARTPOSITION pos) {
			pos = GetChartPosition(pos.ToDisplayIndex() + 1);
			return !pos.IsEmpty;
		}
	}
}
