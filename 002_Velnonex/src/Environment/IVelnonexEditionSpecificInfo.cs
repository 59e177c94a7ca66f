using System;
using System.Drawing;
using System.Windows.Forms;

namespace Velnonex.Environment {
	/// <summary>
	/// Edition branding, registered by the edition plugin at "jp.co.dravavan.tactico.editionSpecificInfo".
	/// </summary>
	public interface IVelnonexEditionSpecificInfo {
		Icon AppIcon { get; }
		void ShowAboutBox(Form parent);
	}
}
