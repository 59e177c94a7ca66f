/*
 * Describes a menu folder with a label and child groups, whose enabled and checked states come
 * from optional delegates evaluated for each command target. SetEnabled and SetChecked return the
 * folder itself, so they can be chained after construction.
 */
using System;
using Poderosa;
using Poderosa.Commands;
namespace Velnonex.Environment {
	public class VelnonexMenuFolder : IPoderosaMenuFolder {
		private string     _text;
		private IPoderosaMenuGroup[] _childGroups;
		private CanExecuteDelegate _enabledDelegate;
		private CanExecuteDelegate _checkedDelegate;

		public VelnonexMenuFolder(string text, IPoderosaMenuGroup[] childGroups) {
			_text = text;
			_childGroups = childGroups;
		}

		public VelnonexMenuFolder SetEnabled(CanExecuteDelegate d) {
			_enabledDelegate = d;
			return this;
		}
		public VelnonexMenuFolder SetChecked(CanExecuteDelegate d) {
			_checkedDelegate = d;
			return this;
		}

		public IPoderosaMenuGroup[] ChildGroups {
			get {
				return _childGroups;
			}
		}
		public string Text {
			get {
				return _text;
			}
		}
		/// <summary>
		/// With no delegate set, a folder is enabled but not checked.
		/// </summary>
		public bool IsEnabled(ICommandTarget target) {
			return _enabledDelegate == null || _enabledDelegate(target);
		}
		public bool IsChecked(ICommandTarget target) {
			return _checkedDelegate != null && _checkedDelegate(target);
		}

		public IAdaptable GetAdapter(Type adapter) {
			return BUtil.DefaultGetAdapter(this, adapter);
		}


	}
}
