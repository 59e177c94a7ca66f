/*
 * Holds the shared part of the condition editor's expression tree. Each node keeps an ordered list
 * of child nodes and an optional argument, and subclasses supply the label, the emptiness test,
 * serialization, copying and expression building. Copies are deep, because the copy constructor
 * calls Copy on the argument and on every child. Deserialize rebuilds a tree from a
 * space-separated prefix token string: it reads an operator token and then, recursively, that
 * operator's children. Any token it does not recognise is looked up as an indicator through the
 * static _conditionFinder, which must be set before such a token is read.
 */
namespace Velnonex.Screening.Editor {
    using System;
    using System.Collections.Generic;
    using System.Text;

    internal abstract class StEditorNodeBase {
        // コールバック関数
        public delegate StEditorNodeBase CreateNodeDelegate();

        // 子ノード
        protected List<StEditorNodeBase> _children;
        // 引数
        protected StEditorNodeArgumentBase _argument;

        // 空節点の配列
        private static StEditorNodeBase[] _emptyArray = new StEditorNodeBase[0];
        // コンストラクト
        public StEditorNodeBase() {
            // A new node starts with no children and no argument; constant and indicator leaves
            // get their argument assigned afterwards, as Deserialize does.
            _children = new List<StEditorNodeBase>(0);
            _argument = null;
        }
        // コピーコンストラクタ
        protected StEditorNodeBase(StEditorNodeBase src) {
            // The argument and each child are duplicated through their own Copy rather than shared
            // by reference with src.
            _children = new List<StEditorNodeBase>(src.ChildCount);
            _argument = (src._argument == null ? null : src._argument.Copy());
            foreach (StEditorNodeBase c in src._children) {
                _children.Add(c.Copy());
            }
        }
        // 中身が空でない子ノード数
        public int NotEmptyNodesCount {
            get {
                // Counts only the children whose IsEmpty is false, e.g. children [A, empty, B]
                // give 2.
                int cnt = 0;
                foreach (StEditorNodeBase n in _children) {
                    if (!n.IsEmpty) {
                        cnt += 1;
                    }
                }
                return cnt;
            }
        }
        // 空節点の配列
        public static StEditorNodeBase[] EmptyArray {
            get { return _emptyArray; }
        }
        // 引数
        public StEditorNodeArgumentBase Argument {
            get { return _argument; }
        }
        // 子ノードの数
        public int ChildCount {
            get { return _children.Count; }
        }
        // 子ノードの取得
        public StEditorNodeBase GetChildAt(int index) {
            // index must be in 0..ChildCount-1, otherwise List throws ArgumentOutOfRangeException.
            return _children[index];
        }
        // 子ノードの配列の取得
        public StEditorNodeBase[] GetChildNodesAsArray() {
            // Returns a new array holding the same child references, so reordering the array does
            // not affect this node, but changing a node in it does.
            return _children.ToArray();
        }
        // 空でない子ノードの配列の取得
        public StEditorNodeBase[] GetNotEmptyNodesAsArray() {
            // Keeps the original order of the non-empty children and returns the same references,
            // not copies, unlike CreateNodeArrayByMyChildren.
            List<StEditorNodeBase> list = new List<StEditorNodeBase>();
            foreach (StEditorNodeBase nd in _children) {
                if (!nd.IsEmpty) {
                    list.Add(nd);
                }
            }
            return list.ToArray();
        }
        // 子ノードを末尾に追加
        public void AddChild(StEditorNodeBase node) {
            // The node is appended as it is, with no check for null or duplicates, and is then
            // counted by ChildCount.
            _children.Add(node);
        }

        // 文字列に変換
        public abstract void Serialize(StringBuilder bld);

        // 空判定
        public abstract bool IsEmpty {
            get;
        }
        // ラベルの取得
        public abstract String Label {
            get;
        }
        // コピー
        public abstract StEditorNodeBase Copy();

        // 指定したサイズの配列を作る（中身は空節点）
        protected StEditorNodeBase[] CreateEmptyNodeArray(int count, CreateNodeDelegate dg) {
            // Each slot gets its own node from dg, so a count of 3 calls dg three times and a
            // count of 0 gives an empty array.
            StEditorNodeBase[] array = new StEditorNodeBase[count];
            for (int i = 0; i < count; ++i) {
                array[i] = dg();
            }
            return array;
        }
        // 子ノードの配列を作る（足りない分は空節点）
        protected StEditorNodeBase[] CreateNodeArrayByMyChildren(int count, CreateNodeDelegate dg) {
            // Copies of the non-empty children go to the front in their order and the rest is
            // filled from dg, e.g. count 3 with children [A, empty, B] gives [copy of A, copy of
            // B, dg()]; more non-empty children than count makes the write past the end throw
            // IndexOutOfRangeException.
            StEditorNodeBase[] nodes = new StEditorNodeBase[count];
            int idx = 0;
            foreach (StEditorNodeBase nd in _children) {
                if (!nd.IsEmpty) {
                    nodes[idx++] = nd.Copy();
                }
            }
            while (idx < count) {
                nodes[idx++] = dg();
            }
            return nodes;
        }
        // 組み立て条件式
        public abstract void TryBuildExpression(StringBuilder bld, BuildExpressionMode mode);

        // デシリアライズ
        public static StEditorNodeBase Deserialize(string format) {
            // Repeated spaces are harmless because empty entries are dropped; only the first
            // complete tree is read, any tokens after it are ignored, and an empty format makes
            // the first token read throw IndexOutOfRangeException.
            string[] words = format.Split( new char[] {' '}, StringSplitOptions.RemoveEmptyEntries );
            int index = 0;
            StEditorNodeBase nd = Deserialize(words, ref index);
            return nd;
        }
        // デシリアライズ（再帰呼び出し用）
        private static StEditorNodeBase Deserialize(string[] tokens, ref int index) {
            // Reads the token at index and moves past it; each operator is followed by its
            // children in prefix order, e.g. "&&3 true false ! false" is an And of true, false and
            // Not(false), and running out of tokens throws IndexOutOfRangeException.
            string tok = tokens[index++];
            int children = 0;
            // tok cannot be empty here because the split removed empty entries; firstCh serves
            // only the numeric-constant test below.
            char firstCh = tok[0];
            StEditorNodeBase nd;
            // && and || may carry a child count right after the operator, e.g. "&&3" gives an And
            // with three children while a bare "&&" defaults to two; a non-numeric suffix makes
            // int.Parse throw FormatException.
            if (tok.StartsWith("&&")) {
                nd = new StLogicalEditorNode(LogicalNodeType.And);
                children = (tok.Length > 2 ? int.Parse(tok.Substring(2)) : 2);
            } else
                if (tok.StartsWith("||")) {
                    nd = new StLogicalEditorNode(LogicalNodeType.Or);
                    children = (tok.Length > 2 ? int.Parse(tok.Substring(2)) : 2);
                } else
                    if (tok == "!") {
                        nd = new StLogicalEditorNode(LogicalNodeType.Not);
                        children = 1;
                    } else
                        if (tok == ">") {
                            nd = new StLogicalEditorNode(LogicalNodeType.Greater);
                            children = 2;
                        } else
                            if (tok == "<") {
                                nd = new StLogicalEditorNode(LogicalNodeType.Less);
                                children = 2;
                            } else
                                if (tok == ">=") {
                                    nd = new StLogicalEditorNode(LogicalNodeType.GreaterEq);
                                    children = 2;
                                } else
                                    if (tok == "<=") {
                                        nd = new StLogicalEditorNode(LogicalNodeType.LessEq);
                                        children = 2;
                                    } else
                                        if (tok == "?:") {
                                            nd = new StNumericEditorNode(NumericNodeType.Cond);
                                            children = 3;
                                        } else
                                            if (tok.StartsWith("+")) {
                                                nd = new StNumericEditorNode(NumericNodeType.Plus);
                                                children = (tok.Length > 1 ? int.Parse(tok.Substring(1)) : 2);
                                            } else
                                                if (tok.StartsWith("*")) {
                                                    nd = new StNumericEditorNode(NumericNodeType.Mul);
                                                    children = (tok.Length > 1 ? int.Parse(tok.Substring(1)) : 2);
                                                } else
                                                    if (tok == "-") {
                                                        nd = new StNumericEditorNode(NumericNodeType.Minus);
                                                        children = 2;
                                                    } else
                                                        if (tok == "/") {
                                                            nd = new StNumericEditorNode(NumericNodeType.Div);
                                                            children = 2;
                                                        } else
                                                            if (tok == "true") {
                                                                nd = new StLogicalEditorNode(LogicalNodeType.Const);
                                                                nd._argument = new StEditorNodeConstantArgument(1.0);
                                                            } else
                                                                if (tok == "false") {
                                                                    nd = new StLogicalEditorNode(LogicalNodeType.Const);
                                                                    nd._argument = new StEditorNodeConstantArgument(0.0);
                                                                } else
                                                                    if ('0' <= firstCh && firstCh <= '9') {
                                                                        nd = new StNumericEditorNode(NumericNodeType.Const);
                                                                        nd._argument = new StEditorNodeConstantArgument(double.Parse(tok));
                                                                    } else
                                                                        if (tok == "LogicalEmpty") {
                                                                            nd = new StLogicalEditorNode(LogicalNodeType.Empty);
                                                                        } else
                                                                            if (tok == "NumericEmpty") {
                                                                                nd = new StNumericEditorNode(NumericNodeType.Empty);
                                                                            } else {
                                                                                // インジケータとみなす
                                                                                StEditorIndicatorItem item = _conditionFinder.Find(tok);
                                                                                // Any other token is looked up by name; an unknown
                                                                                // name throws FormatException with the token in its
                                                                                // message.
                                                                                if (item == null) {
                                                                                    throw new FormatException(string.Format("{0} not found", tok));
                                                                                }
                                                                                // An indicator uses one extra token, its parameter
                                                                                // list, which goes to ParseArgs, so an indicator
                                                                                // name is always followed by that token before the
                                                                                // next node starts.
                                                                                nd = new StNumericEditorNode(NumericNodeType.Indicator);
                                                                                nd._argument = new StEditorNodeIndicatorArgument(
                                                                                    item,
                                                                                    StEditorNodeIndicatorArgument.ParseArgs(tokens[index++]));
                                                                            }
            // 子ノード
            for (int i = 0; i < children; ++i) {
                // Each recursive call moves the shared index past the child's whole subtree, so
                // the next child starts where the previous one ended.
                nd.AddChild(Deserialize(tokens, ref index));
            }
            return nd;
        }
        // 条件式の検索
        internal static IConditionFinder _conditionFinder;
    }

}
