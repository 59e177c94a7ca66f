using System;
using Poderosa;
using Poderosa.Commands;

namespace Velnonex.Environment {
	/// <summary>
	/// Menu item whose enabled state follows its command's CanExecute.
	/// </summary>
	public class VelnonexMenuItemImpl : PoderosaMenuItemImpl {
		public VelnonexMenuItemImpl(IPoderosaCommand command, string text) : base(command, text) {
		}

		public override bool IsEnabled(ICommandTarget target) {
			return AssociatedCommand.CanExecute(target);
		}

		public override IAdaptable GetAdapter(Type adapter) {
			return BUtil.DefaultGetAdapter(this, adapter);
		}
	}
}
