/*
 * Small declarations for the auto-trading editor: two schema tag strings, an expression build
 * mode, a name-based lookup for indicator items, and enums that classify logical and numeric
 * expression nodes and the outcomes of converting a node.
 */
namespace Velnonex.Screening.Editor
{
    internal static class AutoTradingEditorConstants
    {
        public const string EDITOR_COMPLETE_SCHEMA = "complete";
        public const string EDITOR_INCOMPLETE_SCHEMA = "incomplete";
    }
    public enum BuildExpressionMode
    {
        Run,
        Preview
    }

    internal interface IConditionFinder
    {
        /// <summary>
        /// Implementations may return null when no item matches the name, as StEditorIndicators
        /// does.
        /// </summary>
        StEditorIndicatorItem Find(string name);
    }
    internal enum LogicalNodeType
    {
        Empty, Const, And, Or, Not, Greater, Less, GreaterEq, LessEq,
        Indicator
    }
    internal enum NumericNodeType
    {
        Empty, Plus, Minus, Mul, Div, Cond, Const, Indicator
    }
    internal enum NodeConversionActionResult { NodeTypeChangeOnly, ReplaceChildren, Deny }
    internal enum NodeValueType { Logical, Numeric }
}
