/*
 * Binds a command that a keystroke can trigger to one chart schema, found by ID among either the
 * static or the real-time schemas. Each instance registers itself with the command manager when it
 * is constructed. On execution it builds a ChartOpenCommand and delegates to it.
 */
using System;
using System.Windows.Forms;

using Poderosa;
using Poderosa.Sessions;
using Poderosa.Commands;
using Poderosa.Forms;

using Velnonex.Data;
using Velnonex.Environment;
using Velnonex.Chart;

namespace Velnonex.Chart {
	//IGeneralCommandなのでPreferenceSchemaで勝手に設定され、ユーザのキーストローク入力に勝手に反応される

	public class ChartOpenGeneralCommand : IGeneralCommand {
		private bool _forStatic;
		private string _schemaID;
		private Keys _defaultShortcutKey;

		public ChartOpenGeneralCommand(string schemaID, Keys shortcut, bool forStatic) {
			_forStatic = forStatic;
			_schemaID = schemaID;
			_defaultShortcutKey = shortcut;

			VelnonexPlugin.Instance.CommandManager.Register(this);
		}

		public CommandResult InternalExecute(ICommandTarget target, IAdaptable[] args) {
			IPoderosaMainWindow mainwnd = (IPoderosaMainWindow)target.GetAdapter(typeof(IPoderosaMainWindow));
			IPoderosaDocument doc = mainwnd.DocumentTabFeature.ActiveDocument;
			ChartSessionBase chart = doc == null ? null : doc.OwnerSession as ChartSessionBase;

			// The stock comes from the active chart session, or from GetInitialStock when no chart
			// session is active. SameSession is used only when a chart session is active and
			// Control is the sole modifier held; Ctrl+Shift or no modifier opens a new tab.
			ChartOpenCommand cmd = new ChartOpenCommand(FindSchema(),
														chart == null ? GetInitialStock(this._forStatic) : chart.CurrentStock,
														chart == null || Control.ModifierKeys != Keys.Control ? ChartOpenCommand.OpenStyleT.NewTab : ChartOpenCommand.OpenStyleT.SameSession);
			return cmd.InternalExecute(target, args);
		}

		//schemaIDからスキーマを見つけて来る
		private ChartSchema FindSchema() {
			// The forStatic flag given at construction decides which schema lookup is used.
			if (_forStatic)
				return VelnonexRoot.SchemaRoot.FindStaticChartSchema(_schemaID);
			else
				return VelnonexRoot.SchemaRoot.FindRealTimeChartSchema(_schemaID);
		}

		public bool CanExecute(ICommandTarget target) {
			return true; //どこかのウィンドウにフォーカスがいっていってくれないことには……
		}

		public string CommandID {
			get {
				// For example, schemaID "daily" gives "cyritia.openchart.daily".
				return "cyritia.openchart." + _schemaID;
			}
		}

		public string Description {
			get {
				return null;
			}
		}

		public Keys DefaultShortcutKey {
			get {
				return _defaultShortcutKey;
			}
		}

		public ICommandCategory CommandCategory {
			get {
				return null; //nullで良し
			}
		}

		public IAdaptable GetAdapter(Type adapter) {
			return BUtil.DefaultGetAdapter(this, adapter);
		}

		/// <summary>
		/// Picks a fixed default code by edition and chart kind, using an empty code for real-time
		/// charts outside the FX edition. It returns that profile's primary stock, or null when no
		/// profile matches exactly.
		/// </summary>
		public static Stock GetInitialStock(bool forStatic) {
			string prime;
			if (VelnonexVersionInfo.IsFXEdition)
				prime = "USDJPY";
			else {
				if (forStatic)
					prime = "NK225";
				else
					prime = "";
			}
			AbstractStockProfile profile = VelnonexRoot.GlobalStockCollection.FindExact(prime);
			if (profile != null)
				return profile.Primary;
			return null;
		}
	}
}
