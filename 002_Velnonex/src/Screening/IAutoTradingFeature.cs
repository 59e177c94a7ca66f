using System.Windows.Forms;
using Poderosa.Commands;
using Velnonex.Environment;

namespace Velnonex.Screening {
	/// <summary>
	/// 自動売買検証機能。AutoTradingPluginが実装し、スクリーニングプラグインのコマンドから呼ばれる。
	/// </summary>
	public interface IAutoTradingFeature {
		CommandResult OpenAutoTradingDialog(Form parentForm);
		CommandResult OpenAutoTradingPilotDialog(Form parentForm);
		CommandResult OpenJaldelioAutoTradingDialog(Form parentForm);
		CommandResult OpenStrategyEditorDialog();
		/// <summary>
		/// ストラテジエディタが書き込む拡張キットの初期内容。作らない版ではnull。
		/// </summary>
		ExtensionKit CreateInitialExtensionKit();
	}
}
