/*
 * Groups the editor's node types for callers: logical connectives (And, Or, Not), comparisons,
 * arithmetic operators, and the types whose nodes may take a variable number of children. Const
 * and Empty match none of these predicates.
 */
namespace Velnonex.Screening.Editor
{
    using System.Windows.Forms;
    using Velnonex.Screening.ConditionBuilder;
    using Velnonex.Screening.Element;
    using Velnonex.Screening.Indicator;
    using System.Drawing.Design;
    using Hulk.Element;
    using Hulk.Indicator;
    using Brarevan.ORT;
    using Velnonex.Environment;
    using Hephaestus.Command;

    internal static class StEditorUtil
    {
        // 判断ノードかどうか
        public static bool IsLogicalOp(LogicalNodeType nt)
        {
            return (nt == LogicalNodeType.And || nt == LogicalNodeType.Or || nt == LogicalNodeType.Not);
        }
        // 比較ノードかどうか
        public static bool IsCompOp(LogicalNodeType nt)
        {
            return (nt == LogicalNodeType.Greater || nt == LogicalNodeType.Less ||
                nt == LogicalNodeType.GreaterEq || nt == LogicalNodeType.LessEq);
        }
        // 算術ノードかどうか
        public static bool IsArithOp(NumericNodeType nt)
        {
            return (nt == NumericNodeType.Plus || nt == NumericNodeType.Minus || nt == NumericNodeType.Mul || nt == NumericNodeType.Div);
        }
        // 項の次数が可変かどうか
        public static bool IsMultipleChildrenAllowed(LogicalNodeType nt)
        {
            // And and Or correspond to the "&&n" and "||n" tokens, which Deserialize reads with an
            // explicit child count; Not and the comparisons have a fixed arity.
            return (nt == LogicalNodeType.And || nt == LogicalNodeType.Or);
        }
        // 項の次数が可変かどうか
        public static bool IsMultipleChildrenAllowed(NumericNodeType nt)
        {
            return (nt == NumericNodeType.Plus || nt == NumericNodeType.Minus);
        }
    }
}
