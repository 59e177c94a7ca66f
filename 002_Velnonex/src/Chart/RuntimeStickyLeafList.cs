/*
 * Holds RuntimeStickyLeaf items in a list that is created only on the first add, so a fresh
 * instance allocates nothing and reports Count 0.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Velnonex.Chart {
	public class RuntimeStickyLeafList {
		private List<RuntimeStickyLeaf> _leaves;

		public RuntimeStickyLeafList() {
		}

		public bool IsEmpty {
			get {
				return _leaves==null;
			}
		}

		public int Count {
			get {
				if (_leaves==null)
					return 0;
				return _leaves.Count;
			}
		}

		public void AddRuntimeStickyLeaf(RuntimeStickyLeaf leaf) {
			if (_leaves==null)
				_leaves = new List<RuntimeStickyLeaf>();
			_leaves.Add(leaf);
		}

		/// <summary>
		/// Before the first add the list is null, so this needs at least one prior
		/// AddRuntimeStickyLeaf.
		/// </summary>
		public RuntimeStickyLeaf GetStickyLeafAt(int index) {
			return _leaves[index];
		}

		/// <summary>
		/// Resets every held leaf's Bound to Rectangle.Empty, and does nothing before the first
		/// add.
		/// </summary>
		public void ClearLocationSettings() {
			if (_leaves==null)
				return;
			for (int i=0; i<_leaves.Count; i++)
				_leaves[i].Bound = Rectangle.Empty;
		}
	}
}
