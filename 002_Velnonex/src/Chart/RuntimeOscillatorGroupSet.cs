using System.Collections.Generic;

namespace Velnonex.Chart {
	/// <summary>
	/// チャート下部のオシレータ領域の並び。ChartDrawingの領域と同じ順番。
	/// </summary>
	public class RuntimeOscillatorGroupSet {
		private List<RuntimeOscillatorGroup> _groups = new List<RuntimeOscillatorGroup>();

		public void Add(RuntimeOscillatorGroup g) {
			_groups.Add(g);
		}
		public int Count {
			get {
				return _groups.Count;
			}
		}
		public RuntimeOscillatorGroup this[int index] {
			get {
				return _groups[index];
			}
		}
		public bool VisibleAny {
			get {
				return _groups.Exists(g => g.VisibleAny);
			}
		}

		/// <summary>
		/// 表示範囲の値から目盛を決める必要があるグループと、その表示中の要素を返す
		/// </summary>
		public RuntimeOscillatorGroup[] GetValueCheckRequiredGroups(out RuntimeIndicatorElement[] elements) {
			List<RuntimeOscillatorGroup> groups = new List<RuntimeOscillatorGroup>();
			List<RuntimeIndicatorElement> elems = new List<RuntimeIndicatorElement>();
			foreach (RuntimeOscillatorGroup g in _groups) {
				if (!g.IndicatorLocation.ValueCheckRequired)
					continue;
				groups.Add(g);
				foreach (RuntimeIndicator ind in g.Oscillators)
					foreach (RuntimeIndicatorElement e in ind)
						if (e.Visible)
							elems.Add(e);
			}
			elements = elems.ToArray();
			return groups.ToArray();
		}
	}
}
