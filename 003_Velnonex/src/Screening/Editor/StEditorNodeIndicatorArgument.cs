namespace Velnonex.Screening.Editor
{
    using System;
    using System.Text;
    using Velnonex.Script;

    /// <summary>
    /// インジケータとその引数。引数は数値の文字列で、式の$名前に埋め込む。
    /// 組み込みの四本値は引数ひとつ(何日前か)で、$quoteをその日までの足に置き換える。
    /// </summary>
    internal class StEditorNodeIndicatorArgument : StEditorNodeArgumentBase
    {
        private StEditorIndicatorItem _item;
        private string[] _args;

        public StEditorNodeIndicatorArgument(StEditorIndicatorItem item, string[] args)
        {
            _item = item;
            _args = (args == null || args.Length == 0) ? DefaultArgs(item) : args;
        }

        public StEditorIndicatorItem ConditionItem
        {
            get { return _item; }
        }

        public string[] Args
        {
            get { return _args; }
        }

        // 引数の名前（四本値は「日前」）
        public static string[] ArgNames(StEditorIndicatorItem item)
        {
            if (!item.HasArgs)
                return new string[0];
            ParameterListDefinition defs = item.ParsedParameterDefinition;
            if (defs.Count == 0)
                return new string[] { "日前" };
            string[] names = new string[defs.Count];
            for (int i = 0; i < names.Length; ++i)
                names[i] = defs.NameAt(i);
            return names;
        }

        // defaultArgs属性（カンマ区切り）、なければ0
        public static string[] DefaultArgs(StEditorIndicatorItem item)
        {
            string[] names = ArgNames(item);
            string[] given = item.defaultArgs.IsOmitted ? new string[0] : item.defaultArgs.Value.Split(',');
            string[] args = new string[names.Length];
            for (int i = 0; i < args.Length; ++i)
                args[i] = i < given.Length ? given[i].Trim() : "0";
            return args;
        }

        /// <summary>
        /// FormatArgsの書いた一語 "(5,2)" を読む。"()" は引数なし。
        /// </summary>
        public static string[] ParseArgs(string token)
        {
            if (token.Length < 2 || token[0] != '(' || token[token.Length - 1] != ')')
                throw new FormatException(string.Format("{0} is not an argument list", token));
            string body = token.Substring(1, token.Length - 2);
            return body.Length == 0 ? new string[0] : body.Split(',');
        }

        // 保存用：空白を含まない一語
        public void FormatArgs(StringBuilder bld)
        {
            bld.Append('(').Append(string.Join(",", _args)).Append(')');
        }

        // スクリプトの式
        public void FormatExpression(StringBuilder bld)
        {
            string expr = _item.paramExpression.ParseMandatoryString();
            ParameterListDefinition defs = _item.ParsedParameterDefinition;
            if (_item.HasArgs && defs.Count == 0)
            {
                expr = expr.Replace("$quote", "shift(" + _args[0] + ")");
            }
            else
            {
                // 長い名前から置き換えて、$nが$n2の一部を置き換えないようにする
                int[] order = new int[defs.Count];
                for (int i = 0; i < order.Length; ++i)
                    order[i] = i;
                Array.Sort(order, (a, b) => defs.NameAt(b).Length.CompareTo(defs.NameAt(a).Length));
                foreach (int i in order)
                    expr = expr.Replace("$" + defs.NameAt(i), i < _args.Length ? _args[i] : "0");
            }
            bld.Append(expr);
        }

        public override StEditorNodeArgumentBase Copy()
        {
            return new StEditorNodeIndicatorArgument(_item, (string[])_args.Clone());
        }

        // 「終値(1日前)」「移動平均(25)」のように
        public override string FormatLabel()
        {
            string label = _item.label.IsOmitted ? _item.title.ParseOptionalString(_item.id.Value) : _item.label.Value;
            if (_args.Length == 0)
                return label;
            if (_item.HasArgs && _item.ParsedParameterDefinition.Count == 0)
                return _args[0] == "0" ? label : string.Format("{0}({1}日前)", label, _args[0]);
            return string.Format("{0}({1})", label, string.Join(",", _args));
        }
    }
}
