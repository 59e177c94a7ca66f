namespace Velnonex.Screening.Editor
{
    using System.Text;

    /// <summary>
    /// 葉ノードの中身：定数か、引数つきのインジケータ。
    /// </summary>
    internal abstract class StEditorNodeArgumentBase
    {
        // コピー
        public abstract StEditorNodeArgumentBase Copy();

        // 表示用の文字列
        public abstract string FormatLabel();

        // インジケータとして取得（定数ならnull）
        public StEditorNodeIndicatorArgument AsIndicator()
        {
            return this as StEditorNodeIndicatorArgument;
        }
    }
}
