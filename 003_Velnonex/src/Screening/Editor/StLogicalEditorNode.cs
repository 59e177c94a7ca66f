/*
 * Models one node of a logical expression tree in the screening editor. A node is either a leaf
 * (empty placeholder, constant or indicator) or an operator (And, Or, Not or one of four
 * comparisons) whose operands sit in the inherited children list. Serialize writes the tree in
 * prefix order, the node's token first and then each child recursively, while TryBuildExpression
 * writes infix text. TryConversion decides whether a type change can keep the current children or
 * needs a new child array. Comparison nodes get numeric children, built with StNumericEditorNode's
 * empty-node factory.
 */
using System.Linq;
using System.Text;
using Velnonex.DemeterUtility;
using Velnonex.Environment;
using Hermes;

namespace Velnonex.Screening.Editor
{
    internal class StLogicalEditorNode : StEditorNodeBase
    {
        /// <summary>
        /// Selects the branch that Label, Serialize and TryBuildExpression take; changing it leaves
        /// the children list untouched.
        /// </summary>
        private LogicalNodeType _type;

        public StLogicalEditorNode(LogicalNodeType nt)
        {
            _type = nt;
        }

        /// <summary>
        /// Changes only the type and keeps the children, which is what the NodeTypeChangeOnly
        /// result of TryConversion describes.
        /// </summary>
        public void SetType(LogicalNodeType nt)
        {
            _type = nt;
        }

        /// <summary>
        /// Used by Copy: the base constructor receives the source first, then the type is copied.
        /// </summary>
        private StLogicalEditorNode(StLogicalEditorNode src)
            : base(src)
        {
            _type = src._type;
        }

        /// <summary>
        /// type属性とchildren属性、両方を変化させる
        /// </summary>
        /// <param name="nt"></param>
        /// <param name="children"></param>
        public void Reset(LogicalNodeType nt, StEditorNodeBase[] children)
        {
            // The type is set before the list is cleared and refilled in array order, so a null
            // array makes the foreach throw after the type and the cleared list have already
            // changed.
            _type = nt;
            _children.Clear();
            foreach (var c in children)
            {
                _children.Add(c);
            }
        }

        public LogicalNodeType NodeType
        {
            get { return _type; }
        }

        /// <summary>
        /// Only the Empty type counts as empty, whatever children or argument the node holds.
        /// </summary>
        public override bool IsEmpty
        {
            get { return _type == LogicalNodeType.Empty; }
        }

        public override string Label
        {
            get
            {
                switch (_type)
                {
                    case LogicalNodeType.Empty:
                        return "論理: 未定義";
                    // A constant shows true for any nonzero Value, such as 1 or -2, and false for
                    // 0.
                    case LogicalNodeType.Const:
                        if (_argument != null)
                        {
                            return ((StEditorNodeConstantArgument)_argument).Value != 0 ? "true" : "false";
                        }
                        return "Indicator";
                    case LogicalNodeType.Indicator:
                        if (_argument != null)
                        {
                            return _argument.FormatLabel();
                        }
                        return "Indicator";
                    case LogicalNodeType.And:
                        return "結合 ∧(AND)";
                    case LogicalNodeType.Or:
                        return "結合 ∨(OR)";
                    case LogicalNodeType.Not:
                        return "否定";
                    case LogicalNodeType.Greater:
                        return "比較 >";
                    case LogicalNodeType.Less:
                        return "比較 <";
                    case LogicalNodeType.GreaterEq:
                        return "比較 >=";
                    case LogicalNodeType.LessEq:
                        return "比較 <=";
                    default:
                        return "";
                }
            }
        }

        public override void Serialize(StringBuilder bld)
        {
            // Prefix form: each token ends in a space, and the children follow in list order, so
            // And over a and b writes "&& " and then the tokens of a and b.
            switch (_type)
            {
                case LogicalNodeType.Empty:
                    bld.Append("LogicalEmpty ");
                    break;
                case LogicalNodeType.Const:
                    bld.Append(((StEditorNodeConstantArgument)_argument).Value == 0 ? "false " : "true ");
                    break;
                case LogicalNodeType.Indicator:
                    bld.Append(((ExtensionKitItem)_argument.AsIndicator().ConditionItem).id.ParseMandatoryString()).Append(' ');// <KitID>
                    _argument.AsIndicator().FormatArgs(bld);
                    bld.Append(' ');
                    break;
                case LogicalNodeType.And:
                    // The child count follows the operator only when it is not two: three children
                    // give "&&3 ", and two give "&& ".
                    bld.Append("&&").Append(_children.Count != 2 ? _children.Count.ToString() : "").Append(' ');
                    break;
                case LogicalNodeType.Or:
                    bld.Append("||").Append(_children.Count != 2 ? _children.Count.ToString() : "").Append(' ');
                    break;
                case LogicalNodeType.Not:
                    bld.Append("! ");
                    break;
                case LogicalNodeType.Greater:
                    bld.Append("> ");
                    break;
                case LogicalNodeType.Less:
                    bld.Append("< ");
                    break;
                case LogicalNodeType.GreaterEq:
                    bld.Append(">= ");
                    break;
                case LogicalNodeType.LessEq:
                    bld.Append("<= ");
                    break;
            }

            // This loop runs for every type, leaves included, so any children are written right
            // after the node's own token.
            foreach (var c in _children)
            {
                c.Serialize(bld);
            }
        }

        public override void TryBuildExpression(StringBuilder bld, BuildExpressionMode mode)
        {
            // Logical operators wrap their operands in parentheses, while comparisons clear this
            // flag and print bare, as in a > b.
            var parenthesize = true;
            string op = "";
            switch (_type)
            {
                case LogicalNodeType.Empty:
                    // In Preview an empty node shows as "?" so that an unfinished tree still
                    // renders; any other mode stops with a VelnonexException.
                    if (mode == BuildExpressionMode.Preview)
                    {
                        bld.Append("?");
                        return;
                    }
                    else
                    {
                        throw new VelnonexException("未定義要素が含まれています");
                    }
                case LogicalNodeType.Const:
                    bld.Append(((StEditorNodeConstantArgument)_argument).Value == 0 ? "false" : "true");
                    return;
                case LogicalNodeType.Indicator:
                    _argument.AsIndicator().FormatExpression(bld);
                    return;
                case LogicalNodeType.And:
                    op = "&&";
                    break;
                case LogicalNodeType.Or:
                    op = "||";
                    break;
                case LogicalNodeType.Not:
                    // "!" is written before the opening parenthesis, so a single child x becomes
                    // !(x) and no separator is written.
                    op = "!";
                    bld.Append(op);// 単項演算子
                    break;
                case LogicalNodeType.Greater:
                    op = ">";
                    parenthesize = false;// 二項演算子
                    break;
                case LogicalNodeType.Less:
                    op = "<";
                    parenthesize = false;// 二項演算子
                    break;
                case LogicalNodeType.GreaterEq:
                    op = ">=";
                    parenthesize = false;// 二項演算子
                    break;
                case LogicalNodeType.LessEq:
                    op = "<=";
                    parenthesize = false;// 二項演算子
                    break;
            }
            if (parenthesize)
            {
                bld.Append('(');
            }
            // Separators go only between children: And over a, b and c gives (a && b && c), and a
            // node with no children gives ().
            int i = 0;
            foreach (var c in _children)
            {
                if (i > 0)
                {
                    bld.Append(' ').Append(op).Append(' ');
                }
                c.TryBuildExpression(bld, mode);
                i++;
            }
            if (parenthesize)
            {
                bld.Append(')');
            }
        }

        public override StEditorNodeBase Copy()
        {
            var ret = new StLogicalEditorNode(this);
            return ret;
        }

        public void SetArgument(StEditorNodeArgumentBase arg)
        {
            _argument = arg;
        }

        /// <summary>
        /// 変更的な作用はなく、空ノードを新規生成して返す
        /// </summary>
        /// <returns></returns>
        public static StLogicalEditorNode CreateEmptyNode()
        {
            var ret = new StLogicalEditorNode(LogicalNodeType.Empty);
            return ret;
        }

        public static StLogicalEditorNode CastArrayElemOrCreateEmpty(StEditorNodeBase[] arr, int index)
        {
            if (arr == null || index >= arr.Length)
            {
                return CreateEmptyNode();
            }
            return (StLogicalEditorNode)arr[index];
        }

        internal static CreateNodeDelegate _createEmpty = () =>
        {
            return new StLogicalEditorNode(LogicalNodeType.Empty);
        };

        /// <summary>
        /// 現在のtypeがindicatorかemptyなら何でも(子ノード数を減らさなくする場合はnumericかlogicalも)変換先になり得る
        /// 現在のtypeが論理演算子なら、論理演算子に変換できる(子ノード数を減らさなくする場合はnumericに変換できない)
        /// 現在のtypeが比較演算子なら、比較演算子に変換できる(子ノード数を減らさなくする場合は他の演算子に変換できない)
        /// 現在のtypeがその他ならemptyノードの場合に限って変換可能
        /// </summary>
        /// <param name="destType"></param>
        /// <param name="number_of_children">変換後の目標子ノードの個数</param>
        /// <param name="new_children"></param>
        /// <returns></returns>
        public NodeConversionActionResult TryConversion(LogicalNodeType destType, int number_of_children, out StEditorNodeBase[] new_children)
        {
            // new_children stays EmptyArray on every NodeTypeChangeOnly and Deny result; only
            // ReplaceChildren results fill it.
            new_children = EmptyArray;
            // A leaf source going to any leaf target keeps its children, and going to an operator
            // target it gets number_of_children fresh empty slots.
            if (_type == LogicalNodeType.Empty || _type == LogicalNodeType.Indicator || _type == LogicalNodeType.Const)
            {
                switch (destType)
                {
                    case LogicalNodeType.Empty:
                    case LogicalNodeType.Indicator:
                    case LogicalNodeType.Const:
                        // 未定義、インジケータ、定数は中身がないか1項目に完結するので、
                        // children数はなんでもよい。タイプ変更のみなら子ノードはそのまま利用する。
                        return NodeConversionActionResult.NodeTypeChangeOnly;
                    default:
                        break;
                }
                // ●●
                if (StEditorUtil.IsCompOp(destType))
                {
                    // Comparisons compare numbers, so their slots hold numeric empty nodes; every
                    // other operator target gets logical empty nodes.
                    new_children = CreateEmptyNodeArray(number_of_children, StNumericEditorNode._createEmpty);
                }
                else
                {
                    new_children = CreateEmptyNodeArray(number_of_children, _createEmpty);
                }
                return NodeConversionActionResult.ReplaceChildren;
            }
            // Example: And with 3 children going to Or with 3 keeps the children. Going to 2, it
            // rebuilds from its own children if NotEmptyNodesCount is at most 2, and otherwise
            // returns Deny. A logical operator going to a non-logical type skips this block.
            if (StEditorUtil.IsLogicalOp(_type))
            {
                if (StEditorUtil.IsLogicalOp(destType))
                {
                    // ●✕
                    if (_children.Count == number_of_children)
                    {
                        return NodeConversionActionResult.NodeTypeChangeOnly;
                    }
                    // ★
                    if (NotEmptyNodesCount <= number_of_children)
                    {
                        new_children = CreateNodeArrayByMyChildren(number_of_children, _createEmpty);
                        return NodeConversionActionResult.ReplaceChildren;
                    }
                    // ▲
                    return NodeConversionActionResult.Deny;
                }
            }
            if (StEditorUtil.IsCompOp(_type))
            {
                // One comparison becomes another and keeps its children; a comparison going to any
                // other type falls through.
                if (StEditorUtil.IsCompOp(destType))
                {
                    // ●
                    return NodeConversionActionResult.NodeTypeChangeOnly;
                }
            }
            // The remaining cases, such as And to Greater or Greater to Indicator, are allowed
            // only when NotEmptyNodesCount is 0, and they then start over with fresh empty slots
            // chosen as above.
            if (NotEmptyNodesCount != 0)
            {
                return NodeConversionActionResult.Deny;
            }
            // ●●
            if (StEditorUtil.IsCompOp(destType))
            {
                new_children = CreateEmptyNodeArray(number_of_children, StNumericEditorNode._createEmpty);
            }
            else
            {
                new_children = CreateEmptyNodeArray(number_of_children, _createEmpty);
            }
            return NodeConversionActionResult.ReplaceChildren;
        }
    }
}
