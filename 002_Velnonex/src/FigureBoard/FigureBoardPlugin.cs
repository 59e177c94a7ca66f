/*
 * Registers the figure board plugin and keeps the initialized instance in a static field. It also
 * provides a command that shows one shared script scratch pad window, creating it on first use or
 * again after it has been disposed.
 */
using System;

using Poderosa;
using Poderosa.Plugins;
using Poderosa.Commands;
using Poderosa.Forms;
using Poderosa.View;
using Poderosa.Sessions;
using Poderosa.Util;
using Poderosa.Util.Collections;
using Poderosa.Toolkit;


namespace Velnonex.FigureBoard {
	[PluginInfo(ID = FigureBoardPlugin.PLUGIN_ID, Version = "1.0.0", Author = "Dravavan Technology, Inc.", Dependencies = "jp.co.dravavan.tactico")]
	public class FigureBoardPlugin : PluginBase {
		public const string PLUGIN_ID = "jp.co.dravavan.tactico.figureBoard";

		private static FigureBoardPlugin _instance;
		private static ScriptScratchPad _scriptScratchPad;

		public override void InitializePlugin(IPoderosaWorld poderosa) {
			base.InitializePlugin(poderosa);
			// Instance stays null until the host calls InitializePlugin.
			_instance = this;
		}

		public static FigureBoardPlugin Instance {
			get {
				return _instance;
			}
		}
		public static CommandResult ShowScriptScratchPad(ICommandTarget target) {
			if (_scriptScratchPad == null || _scriptScratchPad.IsDisposed) {
				// The command target must adapt to IPoderosaForm, and that form is passed to the
				// new pad's constructor; later calls reuse the existing pad whatever target they
				// receive.
				IPoderosaForm wnd = (IPoderosaForm)((IAdaptable)target).GetAdapter(typeof(IPoderosaForm));
				_scriptScratchPad = new ScriptScratchPad(wnd.AsForm());
			}
			_scriptScratchPad.Show();
			return CommandResult.Succeeded;
		}



	}
}
