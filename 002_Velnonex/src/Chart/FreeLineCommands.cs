/*
 * Changes a free line's category from the chart's context menu. It hands the line to the
 * document's cross checker, which is asked to add the line when its category is Auto and to remove
 * it otherwise. The command never sets Category itself.
 */
namespace Velnonex.Chart {
	using System;
	using Poderosa;
	using Poderosa.Commands;

	public static class FreeLineCommands {

		/// <summary>
		/// チャート画面の、フリーラインのコンテキストメニューにある、カテゴリ変更コマンド
		/// </summary>
		public class ToggleLineCategory : IPoderosaCommand {

			private FreeLine _line;
			private RealTimeChartDocument _document;

			public ToggleLineCategory(RealTimeChartDocument document, FreeLine line) {
				_line = line;
				_document = document;
			}

			public CommandResult InternalExecute(ICommandTarget target, params IAdaptable[] args) {
				if (_line.Category == FreeLineCategory.Auto) {
					_document.FreeLineCrossChecker.AddNewLine(_line);
				}
				else {
					_document.FreeLineCrossChecker.RemoveLine(_line);
				}
				return CommandResult.Succeeded;
			}
			/// <summary>
			/// Always enabled, whatever the target or the line's state.
			/// </summary>
			public bool CanExecute(ICommandTarget target) {
				return true;
			}


			public IAdaptable GetAdapter(Type adapter) {
				return BUtil.DefaultGetAdapter(this, adapter);
			}
		}
	}
}
