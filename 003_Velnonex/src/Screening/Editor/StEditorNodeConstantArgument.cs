namespace Velnonex.Screening.Editor
{
    using System.Globalization;

    /// <summary>
    /// 定数。論理ノードでは0がfalse、それ以外がtrue。
    /// </summary>
    internal class StEditorNodeConstantArgument : StEditorNodeArgumentBase
    {
        private double _value;

        public StEditorNodeConstantArgument(double value)
        {
            _value = value;
        }

        public double Value
        {
            get { return _value; }
        }

        public override StEditorNodeArgumentBase Copy()
        {
            return new StEditorNodeConstantArgument(_value);
        }

        /// <summary>
        /// 保存形式と式にもそのまま使うので、カルチャによらない数値の書式("R")で書く。
        /// </summary>
        public override string FormatLabel()
        {
            return _value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
