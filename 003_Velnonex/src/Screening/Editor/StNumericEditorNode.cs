/*
 * Models one node of a numeric expression tree in the screening editor. A node is either a leaf
 * (empty placeholder, indicator or constant) or an operator (conditional, plus, minus, multiply or
 * divide) whose operands sit in the inherited children list. Serialize writes prefix tokens
 * followed by each child, and TryBuildExpression writes infix text. TryConversion works out
 * whether a type change keeps the current children or needs a new array. A conditional node's
 * first child is a StLogicalEditorNode, so numeric and logical trees nest inside each other.
 */
using Velnonex.DemeterUtility;
using Velnonex.Environment;
using Hermes;
using System.Linq;
using System.Text;

namespace Velnonex.Screening.Editor
{
    /// <summary>
    /// ユーザーが一つ分解するごとに新規作成されるわけではないので、差異があるプロパティは値設定用メソッドで対応する。
    /// </summary>
    internal class StNumericEditorNode : StEditorNodeBase
    {
        /// <summary>
        /// Drives every switch below; SetType changes it without touching the children.
        /// </summary>
        private NumericNodeType _type;

        public StNumericEditorNode(NumericNodeType nt)
        {
            _type = nt;
        }

        /// <summary>
        /// Used by Copy: the base constructor receives the source, then the type is copied.
        /// </summary>
        private StNumericEditorNode(StNumericEditorNode src)
            : base(src)
        {
            _type = src._type;
        }

        public void SetType(NumericNodeType nt)
        {
            _type = nt;
        }

        /// <summary>
        /// type属性とchildren属性、両方を変化させる
        /// </summary>
        /// <param name="nt"></param>
        /// <param name="children"></param>
        public void Reset(NumericNodeType nt, StEditorNodeBase[] children)
        {
            // The type is set before the list is cleared and refilled in array order; a null array
            // throws after both have changed.
            _type = nt;
            _children.Clear();
            foreach (var c in children)
            {
                _children.Add(c);
            }
        }

        public void SetArgument(StEditorNodeArgumentBase arg)
        {
            _argument = arg;
        }

        public NumericNodeType NodeType
        {
            get { return _type; }
        }

        public double GetConstantValue()
        {
            // Valid only for a node whose argument is a StEditorNodeConstantArgument: another
            // argument type makes the cast throw, and a null argument makes reading Value throw.
            return ((StEditorNodeConstantArgument)_argument).Value;
        }

        public override bool IsEmpty
        {
            get { return _type == NumericNodeType.Empty; }
        }

        public override string Label
        {
            get
            {
                switch (_type)
                {
                    case NumericNodeType.Empty:
                        return "数値: 未定義";
                    case NumericNodeType.Indicator:
                        if (_argument != null)
                        {
                            return _argument.FormatLabel();
                        }
                        return "Indicator";
                    case NumericNodeType.Cond:
                        return "条件分岐 (条件/真のときの値/偽のときの値)";
                    // Unlike the logical node, a numeric constant's label is the FormatLabel text
                    // of its argument.
                    case NumericNodeType.Const:
                        if (_argument != null)
                        {
                            return _argument.FormatLabel();
                        }
                        return "const";
                    case NumericNodeType.Plus:
                        return "＋";
                    case NumericNodeType.Minus:
                        return "－";
                    case NumericNodeType.Mul:
                        return "×";
                    case NumericNodeType.Div:
                        return "÷";
                    default:
                        return "";
                }
            }
        }

        public override StEditorNodeBase Copy()
        {
            return new StNumericEditorNode(this);
        }

        public override void Serialize(StringBuilder bld)
        {
            // Prefix form: the node's token comes first and each child serializes itself after it
            // in list order.
            switch (_type)
            {
                case NumericNodeType.Empty:
                    bld.Append("NumericEmpty ");
                    break;
                case NumericNodeType.Indicator:
                    bld.Append(((ExtensionKitItem)_argument.AsIndicator().ConditionItem).id.ParseMandatoryString()).Append(' '); // <KitID>
                    _argument.AsIndicator().FormatArgs(bld);
                    bld.Append(' ');
                    break;
                case NumericNodeType.Cond:
                    // The "?: " token is followed by the condition, the value when true and the
                    // value when false, in child order.
                    bld.Append("?: ");
                    break;
                case NumericNodeType.Const:
                    bld.Append(_argument.FormatLabel());
                    bld.Append(' ');
                    break;
                case NumericNodeType.Plus:
                    // Plus and Minus append the child count when it is not two, so four operands
                    // give "+4 "; Mul and Div write no count.
                    bld.Append("+").Append(_children.Count != 2 ? _children.Count.ToString() : "").Append(' ');
                    break;
                case NumericNodeType.Minus:
                    bld.Append("-").Append(_children.Count != 2 ? _children.Count.ToString() : "").Append(' ');
                    break;
                case NumericNodeType.Mul:
                    bld.Append("* ");
                    break;
                case NumericNodeType.Div:
                    bld.Append("/ ");
                    break;
            }

            foreach (var c in _children)
            {
                c.Serialize(bld);
            }
        }

        public override void TryBuildExpression(StringBuilder bld, BuildExpressionMode mode)
        {
            // Nothing below clears this flag, so all arithmetic output is parenthesized: Plus over
            // a, b and c gives (a + b + c).
            var parenthesize = true;
            string op = "";
            switch (_type)
            {
                case NumericNodeType.Empty:
                    // In Preview an empty node renders as "?"; any other mode stops with a
                    // VelnonexException.
                    if (mode == BuildExpressionMode.Preview)
                    {
                        bld.Append("?");
                        return;
                    }
                    else
                    {
                        throw new VelnonexException("未定義の要素があります");
                    }
                case NumericNodeType.Indicator:
                    _argument.AsIndicator().FormatExpression(bld);
                    return;
                case NumericNodeType.Cond:
                    // Cond reads children 0, 1 and 2 without parentheses, giving condition?
                    // whenTrue : whenFalse; with fewer than three children the indexing throws.
                    _children[0].TryBuildExpression(bld, mode);
                    bld.Append("? ");
                    _children[1].TryBuildExpression(bld, mode);
                    bld.Append(" : ");
                    _children[2].TryBuildExpression(bld, mode);
                    return;
                case NumericNodeType.Const:
                    // A constant prints its FormatLabel text plus a space, the same text Serialize
                    // writes.
                    bld.Append(_argument.FormatLabel());
                    bld.Append(' ');
                    return;
                case NumericNodeType.Plus:
                    op = "+";
                    break;
                case NumericNodeType.Minus:
                    op = "-";
                    break;
                case NumericNodeType.Mul:
                    op = "*";
                    break;
                case NumericNodeType.Div:
                    op = "/";
                    break;
            }
            if (parenthesize)
            {
                bld.Append('(');
            }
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

        /// <summary>
        /// A factory passed to the base array builders, and also used by StLogicalEditorNode for
        /// comparison slots.
        /// </summary>
        internal static CreateNodeDelegate _createEmpty = () =>
        {
            return new StNumericEditorNode(NumericNodeType.Empty);
        };

        /// <summary>
        /// 変更的な作用はなく、空ノードを新規生成して返す
        /// </summary>
        /// <returns></returns>
        public static StNumericEditorNode CreateEmptyNode()
        {
            var ret = new StNumericEditorNode(NumericNodeType.Empty);
            return ret;
        }

        public static StNumericEditorNode CastArrayElemOrCreateEmpty(StEditorNodeBase[] arr, int index)
        {
            // A null array or an index past its end yields a fresh empty node; otherwise the
            // element is cast, which throws if the element is not a numeric node.
            if (arr == null || index >= arr.Length)
            {
                return CreateEmptyNode();
            }
            return (StNumericEditorNode)arr[index];
        }

        /// <summary>
        /// 現在のtypeがindicatorかemptyなら何でも(子ノード数を減らさなくする場合はnumericかlogicalも)変換先になり得る
        /// 現在のtypeが四則演算子なら、四則演算子に変換できる(子ノード数を減らさなくする場合はlogicalに変換できない)
        /// 現在のtypeがその他ならemptyノードの場合に限って変換可能
        /// </summary>
        /// <param name="destType"></param>
        /// <param name="number_of_children">変換後の目標子ノードの個数</param>
        /// <param name="new_children"></param>
        /// <returns></returns>
        public NodeConversionActionResult TryConversion(NumericNodeType destType, int number_of_children, out StEditorNodeBase[] new_children)
        {
            // new_children stays EmptyArray on NodeTypeChangeOnly and Deny; only ReplaceChildren
            // fills it.
            new_children = EmptyArray;
            // A leaf source going to a leaf target keeps its children; going to an operator target
            // it gets fresh empty slots.
            if (_type == NumericNodeType.Empty || _type == NumericNodeType.Indicator || _type == NumericNodeType.Const)
            {
                switch (destType)
                {
                    case NumericNodeType.Empty:
                    case NumericNodeType.Indicator:
                    case NumericNodeType.Const:
                        // 未定義、インジケータ、定数は中身がないか1項目に完結するので、
                        // children数はなんでもよい。タイプ変更のみなら子ノードはそのまま利用する。
                        return NodeConversionActionResult.NodeTypeChangeOnly;
                    default:
                        break;
                }
                // ●●
                new_children = CreateEmptyNodeArray(number_of_children, _createEmpty);
                // A conditional's first slot holds its condition, so the numeric empty there is
                // replaced with a logical one. With 3 slots this gives [logical empty, numeric
                // empty, numeric empty]; number_of_children must be at least 1, or the indexing
                // throws.
                if (destType == NumericNodeType.Cond)
                {
                    new_children[0] = new StLogicalEditorNode(LogicalNodeType.Empty);
                }
                return NodeConversionActionResult.ReplaceChildren;
            }
            // Example: Plus with 3 children going to Minus with 3 keeps the children. Going to 2,
            // it rebuilds from its own children when NotEmptyNodesCount is at most 2, and
            // otherwise returns Deny.
            if (StEditorUtil.IsArithOp(_type) && StEditorUtil.IsArithOp(destType))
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
            // Everything else, such as Cond to Plus or Plus to Const, needs NotEmptyNodesCount to
            // be 0 and then gets fresh empty slots.
            if (NotEmptyNodesCount != 0)
            {
                return NodeConversionActionResult.Deny;
            }
            // ●●
            new_children = CreateEmptyNodeArray(number_of_children, _createEmpty);
            // This is the same condition-slot swap as above, for operator sources that hold no
            // non-empty children.
            if (destType == NumericNodeType.Cond)
            {
                new_children[0] = new StLogicalEditorNode(LogicalNodeType.Empty);
            }
            return NodeConversionActionResult.ReplaceChildren;
        }
    }
}
