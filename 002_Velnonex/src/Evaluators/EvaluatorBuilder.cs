/*
 * Walks a parsed expression tree as a visitor and turns each node into an evaluator, checking
 * types as it goes and throwing ScriptException, with the offending expression formatted back to
 * text, when they do not fit. Each visit builds its children first and then picks a specialised
 * evaluator from their result types, inserting Int-to-Double conversions where numbers are mixed.
 * The shared EvaluatorBuildContext carries the current context type for this and call matching,
 * resolves names, parameters and system functions, and hands out local slots; Reference
 * temporarily changes the context type, and Lambda builds its body in a fresh nested context.
 */
using System;
using System.Collections.Generic;
using Velnonex.Script;
using Velnonex.Values;

namespace Velnonex.Evaluators
{
    /// <summary>
    /// 評価器の展開
    /// </summary>
    public class EvaluatorBuilder : ExpressionVisitor<Evaluator>
    {
        /// <summary>
        /// Shared build state; evaluators such as the binary operator ones reserve their local
        /// slots in it as they are constructed.
        /// </summary>
        EvaluatorBuildContext _info;

        public EvaluatorBuilder(EvaluatorBuildContext info)
        {
            _info = info;
        }

        /// <summary>
        /// 式を評価器に変換する
        /// </summary>
        public Evaluator Build(Expression expr) { return expr.Apply<Evaluator>(this); }

        /// <summary>
        /// 現在のコンテキスト情報
        /// </summary>
        public EvaluatorBuildContext Context { get { return _info; } }

        /// <summary>
        /// リテラル数値式の展開
        /// - 数値リテラルを LiteralEvaluator に展開する．
        /// - リテラルの表現が小数点あり or 文字列長が10文字以上なら，コンテンツを Double とする。
        /// それ以外なら Int とする。
        /// </summary>
        public override Evaluator LiteralNumber(LiteralNumberExpression expr)
        {
            // The Int or Double choice is made in CreateNumber, e.g. "42" becomes Int and "42.0"
            // becomes Double; parse errors surface here at build time.
            return LiteralEvaluator.CreateNumber(expr.Value);
        }

        /// <summary>
        /// リテラルブール式の展開
        /// - ブールリテラルを LiteralEvaluator に展開する．
        /// </summary>
        public override Evaluator LiteralBoolean(LiteralBooleanExpression expr)
        {
            return LiteralEvaluator.CreateBool( expr.Value );
        }

        /// <summary>
        /// リテラル時間式の展開
        /// </summary>
        public override Evaluator LiteralTime(LiteralTimeExpression expr)
        {
            // The text is parsed with int.Parse in LiteralEvaluator, so a time literal must be an
            // integer string by this point.
            return LiteralEvaluator.CreateTime(expr.Value);
        }

        /// <summary>
        /// リテラル日付式の展開
        /// </summary>
        public override Evaluator LiteralDate(LiteralDateExpression expr)
        {
            return LiteralEvaluator.CreateDate(expr.Value);
        }

        /// <summary>
        /// リテラル文字列式の展開
        /// - 文字列リテラルを LiteralEvaluator に展開する．
        /// </summary>
        public override Evaluator LiteralString(LiteralStringExpression expr)
        {
            return LiteralEvaluator.CreateString(expr.Value);
        }

        /// <summary>
        /// 参照式の展開
        /// </summary>
        public override Evaluator Symbol(SymbolExpression expr)
        {
            // this is tested before any name lookup, so a value named this is never reached; it
            // needs a non-null ContextType, such as the left side's type while Reference builds
            // its right side.
            if (expr.Symbol == "this") {
                if (_info.ContextType != null) {
                    return new ThisEvaluator(_info.ContextType);
                }
                else {
                    throw new ScriptException("コンテキストタイプがない状態でthis参照はできません");
                }
            }

            NamedValueCollection val_list = _info.ResolveValue(expr.Symbol);
            // A single match becomes a direct reference; otherwise the name has several candidates
            // and the choice is left to Invoke, which matches them against the argument types.
            if (val_list.single != null) {
                // 実体値参照
                return new NamedValueRefEvaluator(val_list.single);
            }
            else {
                // 関数選択
                return new MultipleNamedValueRefEvaluator(val_list.multiple);
            }
        }

        /// <summary>
        /// 呼び出し式の展開
        /// </summary>
        public override Evaluator Invoke(InvokeExpression expr)
        {
            BT context_type = _info.ContextType;    // この関数を呼び出しているコンテキストのタイプ
            SystemFunctionCandidate sys_func_check = CheckSystemFunctionInvocation(expr);
            IBSystemFunction func;
            Evaluator context_evaluator;
            // A call is a system-function call only when its target is a bare name or a reference
            // whose right side is a name, and that name resolves to a system function; the
            // function builds its own argument evaluators, and the left side of a reference, if
            // any, becomes the context evaluator.
            if (sys_func_check != null && (func = _info.ResolveSystemFunction(sys_func_check.name)) != null) {
                // システム関数だった
                context_evaluator = (sys_func_check.target_expr != null) ? sys_func_check.target_expr.Apply(this) : null;
                return new SystemFunctionEvaluator(_info,
                                                func,
                                                context_evaluator,
                                                func.CreateArgEvaluators(this, expr));
            }
            else {
                // 普通の関数呼び出し
                List<Evaluator> arg_list = new List<Evaluator>();
                List<BT> arg_type_list = new List<BT>();
                Evaluator eval;
                // Arguments are built in order before the target, so any local slots they reserve
                // are requested before those of the target; their types form the signature used to
                // pick or check the function.
                foreach (Expression e in expr) {
                    eval = e.Apply(this);
                    arg_list.Add(eval);
                    arg_type_list.Add(eval.BT);
                }

                Evaluator func_target_eval = expr.Target.Apply(this);

                // 関数を決める
                if (func_target_eval is MultipleNamedValueRefEvaluator) {
                    MultipleNamedValueRefEvaluator multi = (MultipleNamedValueRefEvaluator)func_target_eval;
                    BFunctionT ftype;
                    // Overload choice takes the first candidate, in collection order, whose
                    // function type accepts the current context type and the argument types, e.g.
                    // with f(int) listed before f(double), a call with one Int argument picks
                    // f(int) if both accept it.
                    for (int i = 0; i < multi.Count; ++i) {
                        ftype = multi.GetAt(i).BT as BFunctionT;
                        if (ftype != null &&
                            ftype.IsMatchArgs(_info.ContextType, arg_type_list.ToArray())) {
                            //コンテキスト＋引数の型を見て一致するものを選択する
                            multi.CollectIndex = i;
                            // The chosen candidate replaces the multiple reference, and
                            // CollectIndex records which one was taken.
                            func_target_eval = new NamedValueRefEvaluator(multi.GetAt(i));
                            break;
                        }
                    }

                    // A CollectIndex of -1 after the loop is reported as an unresolved call naming
                    // the target expression.
                    if (multi.CollectIndex == -1) {
                        throw new ScriptException(
                            String.Format(" {0} に対する呼び出しが解決できません", FormatExpression(expr.Target))
                            );
                    }
                }
                else {
                    // 通常の参照
                    BFunctionT func_t = func_target_eval.BT as BFunctionT;
                    // A single target must have a function type and accept the context type plus
                    // argument types; either failure throws, the second listing expected and
                    // actual types.
                    if (func_t == null) {
                        throw new ScriptException(
                            String.Format(" {0} は関数ではありません", FormatExpression(expr.Target))
                            );
                    }
                    if (func_t.IsMatchArgs(_info.ContextType, arg_type_list.ToArray()) == false) {
                        throw new ScriptException(
                            String.Format(" {0} に対する呼び出しで引数の型が異なります\nExpected:{1} Actual:{2}",
                                            FormatExpression(expr.Target),
                                            func_t.Name,
                                            BT.ListNames(arg_type_list.ToArray()))
                            );
                    }
                }

                // The same InvokeEvaluator is used whether the target was chosen from candidates
                // or referenced directly.
                Evaluator ret = new InvokeEvaluator(_info, func_target_eval, arg_list.ToArray());
                return ret;
            }
        }

        /// <summary>
        /// Only recognises the target shape and does not check that the name is a system function,
        /// which Invoke does by resolving it; e.g. obj.len gives name len with target obj, and a
        /// target of any other expression type returns null.
        /// </summary>
        SystemFunctionCandidate CheckSystemFunctionInvocation(InvokeExpression expr)
        {
            SymbolExpression sym_expr = expr.Target as SymbolExpression;
            if (sym_expr != null) {
                return new SystemFunctionCandidate(sym_expr.Symbol, null);
            }
            ReferenceExpression ref_expr = expr.Target as ReferenceExpression;
            if (ref_expr != null) {
                sym_expr = ref_expr.Right as SymbolExpression;
                if (sym_expr != null) {
                    return new SystemFunctionCandidate(sym_expr.Symbol, ref_expr.Left);
                }
            }
            return null;
        }

        /// <summary>
        /// Name of a possible system function and the expression it is called on, which is null for
        /// a bare name.
        /// </summary>
        class SystemFunctionCandidate
        {
            public string name;
            public Expression target_expr;

            public SystemFunctionCandidate(string n, Expression e)
            {
                name = n;
                target_expr = e;
            }
        }

        /// <summary>
        /// パラメータ式の展開
        /// </summary>
        /// <param name="expr"></param>
        /// <returns></returns>
        public override Evaluator Parameter(ParameterExpression expr)
        {
            // Parameters are looked up by symbol in the build context, so an unknown one fails at
            // build time rather than during evaluation.
            INamedValue value = _info.GetParameter(expr.Symbol);
            if (value == null) {
                throw new ScriptException(String.Format("パラメータ {0} が見つかりません", expr.Symbol));
            }

            return new ParameterEvaluator(value);
        }

        /// <summary>
        /// 単項演算式の展開
        /// </summary>
        public override Evaluator UnaryOp(UnaryOpExpression expr)
        {
            // The operand is built first so its type can choose the evaluator: Inverse needs Int
            // or Double and receives that type, LogicalNot needs Bool, and anything else throws.
            Evaluator content = expr.Content.Apply<Evaluator>(this);
            UnaryOperator op = expr.Operator;
            BT type = content.BT;

            if (op == UnaryOperator.Inverse
                && IsNumberType(type)) {
                return new InverseEvaluator(_info, content, type);
            }
            else if (op == UnaryOperator.LogicalNot
                        && type == Values.BT.Bool) {
                return new LogicalNotEvaluator(_info, content, type);
            }

            throw new ScriptException(
                String.Format("{0} を '{1}' で演算することはできません。",
                                FormatExpression(expr.Content), expr.OperatorAsString)
                );
        }

        /// <summary>
        /// 二項演算式の展開
        /// </summary>
        public override Evaluator BinaryOp(BinaryOpExpression expr)
        {
            // Both operands are built, left first, before any type check, so errors inside an
            // operand are reported before a mismatch between them.
            Evaluator left = expr.Left.Apply<Evaluator>(this);
            Evaluator right = expr.Right.Apply<Evaluator>(this);
            BinaryOperator op = expr.Operator;
            BT left_type = left.BT;
            BT right_type = right.BT;

            // Exact Int on both sides keeps integer arithmetic, so 7 / 2 is 3 here, while 7 / 2.0
            // takes the mixed branch and gives 3.5.
            if (left_type == Values.BT.Int && right_type == Values.BT.Int) {
                // 二項演算式、数値型（整数）
                if (IsArithmeticOp(op)) {
                    return new BinaryOpIntArithEvaluator(_info, left, right, op);
                }
                else if (IsCompareOp(op)) {
                    return new BinaryOpIntCompEvaluator(_info, left, right, op);
                }
            }
            else if (IsNumberType(left_type) && IsNumberType(right_type)) {
                // 二項演算式、数値型
                if (left_type == Values.BT.Int) {
                    // Mixed numbers wrap each Int side in a conversion to Double, e.g. 1 + 2.5
                    // becomes I2D(1) + 2.5 and yields 3.5; Mod passes IsArithmeticOp, so a Mod
                    // with a Double side reaches BinaryOpDoubleArithEvaluator, whose operator
                    // lookup throws.
                    left = EvaluatorUtil.CreateI2D(_info, left);
                }
                if (right_type == Values.BT.Int) {
                    right = EvaluatorUtil.CreateI2D(_info, right);
                }

                if (IsArithmeticOp(op)) {
                    return new BinaryOpDoubleArithEvaluator(_info, left, right, op);
                }
                else if (IsCompareOp(op)) {
                    return new BinaryOpDoubleCompEvaluator(_info, left, right, op);
                }
            }
            else if (IsNumberArrayType(left_type) && IsNumberArrayType(right_type)) {
                // 二項演算式、数値配列型
                if (op == BinaryOperator.Plus ||
                    op == BinaryOperator.Minus ||
                    op == BinaryOperator.Multiply) {

                    // Number arrays support only Plus, Minus and Multiply; the int array evaluator
                    // is used only when both element types are Int, otherwise the double one, and
                    // Divide or Mod fall through to the error.
                    if (left_type.AsArray().ElementType == Values.BT.Int && right_type.AsArray().ElementType == Values.BT.Int) {
                        return new BinaryOpIntArrayArithEvaluator(_info, left, right, op);
                    }
                    else {
                        return new BinaryOpDoubleArrayArithEvaluator(_info, left, right, op);
                    }
                }
            }
            else if (left_type == Values.BT.Bool && right_type == Values.BT.Bool) {
                // 二項演算式、ブール型
                if (IsLogicalOp(op)) {
                    // Logical operators need Bool on both sides; comparisons between two Bools are
                    // not handled here and throw.
                    return new BinaryOpBoolEvaluator(_info, left, right, op);
                }
            }
            else if (left_type == Values.BT.String && right_type == Values.BT.String) {
                // 二項演算式、文字列型
                if (IsCompareOp(op)) {
                    // Strings support the six comparisons only; Plus on two strings falls through
                    // to the error.
                    return new StringCompareEvaluator(_info, left, right, op);
                }
            }

            // Reached for every type pair not accepted above, and also for an accepted pair with
            // an unsupported operator, e.g. Int And Int.
            throw new ScriptException(
                String.Format("{0} と {1} を '{2}' で演算することはできません。",
                                FormatExpression(expr.Left),
                                FormatExpression(expr.Right),
                                expr.OperatorAsString)
                );
        }

        /// <summary>
        /// 条件式の展開
        /// </summary>
        public override Evaluator Condition(ConditionalExpression expr)
        {
            Evaluator condition = expr.Condition.Apply<Evaluator>(this);
            // The condition must be exactly Bool, and it is checked before either branch is built.
            if (condition.BT != Values.BT.Bool) {
                throw new ScriptException(String.Format("{0}は bool 型でなければなりません", FormatExpression(expr.Condition)));
            }

            Evaluator trueCase = expr.TrueCase.Apply<Evaluator>(this);
            Evaluator falseCase = expr.FalseCase.Apply<Evaluator>(this);

            // Branch types are unified: two Ints stay Int, mixed numbers convert the Int branch to
            // Double, e.g. a condition choosing between 1 and 2.5 yields Double, and any other
            // pair is accepted only when the true branch's type converts to the false branch's.
            if (trueCase.BT == BT.Int && falseCase.BT == BT.Int) {
                // どちらも整数
                return new ConditionalEvaluator(condition, trueCase, falseCase);
            }
            else if (IsNumberType(trueCase.BT) && IsNumberType(falseCase.BT)) {
                // 数値型
                if (trueCase.BT == BT.Int) {
                    trueCase = EvaluatorUtil.CreateI2D(_info, trueCase);
                }
                if (falseCase.BT == BT.Int) {
                    falseCase = EvaluatorUtil.CreateI2D(_info, falseCase);
                }
                return new ConditionalEvaluator(condition, trueCase, falseCase);
            }
            else {
                // 暗黙キャストでチェック
                if (trueCase.BT.IsConvertibleTo(falseCase.BT)) {
                    // The ConditionalEvaluator takes its type from the true branch.
                    return new ConditionalEvaluator(condition, trueCase, falseCase);
                }
                else {
                    throw new ScriptException(String.Format("{0}と{1}に型の互換性がありません", FormatExpression(expr.TrueCase), FormatExpression(expr.FalseCase)));
                }
            }
        }

        /// <summary>
        /// 参照記号式の展開
        /// 参照記号演算式を ReferenceEvaluator に展開する．
        /// </summary>
        public override Evaluator Reference(ReferenceExpression expr)
        {
            // The left side is built in the outer context, and its type then becomes the context
            // type while the right side is built, so a this or a call on the right is matched
            // against the left side's type.
            Evaluator left = expr.Left.Apply<Evaluator>(this);

            BT tmp_context = _info.ContextType;     // コンテキストを退避

            _info.ContextType = left.BT;

            Evaluator right = expr.Right.Apply<Evaluator>(this);

            // Restoring the saved context type keeps later siblings, such as the next argument in
            // a call, from seeing the left side's type.
            _info.ContextType = tmp_context;

            return new ReferenceEvaluator(left, right);
        }

        /// <summary>
        /// 配列参照式の展開
        /// [..]参照記号演算式を ArrayEvaluator に展開する．
        /// </summary>
        public override Evaluator Array(ArrayExpression expr)
        {
            Evaluator target = expr.Target.Apply<Evaluator>(this);
            // The target must have an array type and the index must be exactly Int; Double indices
            // are not converted.
            if (target.BT.AsArray() == null) {
                throw new ScriptException(String.Format("{0}は配列ではありません", FormatExpression(expr.Target)));
            }

            Evaluator index = expr.Index.Apply(this);
            if (index.BT != BT.Int) {
                throw new ScriptException(String.Format("{0}は整数ではありません", FormatExpression(expr.Index)));
            }

            return new ArrayEvaluator(target, index);
        }

        /// <summary>
        /// ラムダ式の展開
        /// </summary>
        public override Evaluator Lambda(LambdaExpression expr)
        {
            // The lambda gets its own build context sharing only the parameter provider, so its
            // arguments and the locals its body reserves are defined there rather than in the
            // enclosing context; the context type is passed as null.
            EvaluatorBuildContext lambda_ctx = new EvaluatorBuildContext(_info.ParameterProvider);
            lambda_ctx.Initialize((BT)null, expr.Args);             // 型は外で決める

            // Called before the body is built so the link to the enclosing context is in place
            // while the body is resolved.
            lambda_ctx.SetExternalValueHolders(_info);

            // A new builder over lambda_ctx is used so the body reserves its locals in the lambda
            // context.
            Evaluator lambda_body = expr.Body.Apply(new EvaluatorBuilder(lambda_ctx));

            BMethod method = new BMethod(lambda_ctx.Arguments,
                                        lambda_body);

            // Fix receives the finished lambda context after the body is built, when every local
            // the body reserved is already defined.
            method.Fix(lambda_ctx);

            return new LambdaEvaluator(lambda_ctx, method);
        }

        /// <summary>
        /// Builds a method body with this builder and pairs it with the current context's
        /// arguments; unlike Lambda it does not call Fix.
        /// </summary>
        public BMethod BuildMethod(Expression body_expr)
        {
            Evaluator eval = body_expr.Apply(this);
            return new BMethod(_info.Arguments, eval);
        }

        /// <summary>
        /// let文の展開
        /// </summary>
        public override Evaluator Let(LetExpression expr)
        {
            List<int> idx_list = new List<int>();
            List<Evaluator> eval_list = new List<Evaluator>();

            // Each initializer is built before its own name is defined, and in order, so with
            // locals x then y, y's initializer is built after x is defined; the body is built
            // last, after every name.
            for (int i = 0; i < expr.LocalVarCount; ++i) {
                Evaluator local_evaluator = expr.LocalExprAt(i).Apply(this);
                eval_list.Add(local_evaluator);

                //ローカル変数配列に値を登録する（ 配列添字、値 の組み合わせ）
                int local_index = _info.DefineLocal(expr.LocalNameAt(i), local_evaluator.BT);

                idx_list.Add(local_index);
            }

            Evaluator body = expr.Body.Apply<Evaluator>(this);

            // Slot indices and initializer evaluators are passed as parallel arrays, index i of
            // each belonging to local i.
            return new LetEvaluator( _info, idx_list.ToArray(), eval_list.ToArray(), body);
        }


        /// <summary>
        /// Mod counts as arithmetic here, which lets it reach both numeric arithmetic evaluators.
        /// </summary>
        private static bool IsArithmeticOp( BinaryOperator op )
        {
            return (op == BinaryOperator.Plus || op == BinaryOperator.Minus || op == BinaryOperator.Multiply ||
                    op == BinaryOperator.Divide || op == BinaryOperator.Mod);
        }

        private static bool IsLogicalOp(BinaryOperator op)
        {
            return (op == BinaryOperator.And || op == BinaryOperator.Or || op == BinaryOperator.Predication);
        }

        private static bool IsCompareOp(BinaryOperator op)
        {
            return (op == BinaryOperator.Greater || op == BinaryOperator.GreaterEq || op == BinaryOperator.Smaller
                    || op == BinaryOperator.SmallerEq || op == BinaryOperator.Eq || op == BinaryOperator.NotEq);
        }

        /// <summary>
        /// Only the scalar Int and Double types count; arrays are tested separately by
        /// IsNumberArrayType.
        /// </summary>
        private static bool IsNumberType(BT vt)
        {
            return (vt == BT.Int || vt == BT.Double);
        }

        private static bool IsNumberArrayType(BT vt)
        {
            // AsArray gives null for non-array types, which is treated as not a number array.
            BArrayT ary_t = vt.AsArray();
            return (ary_t != null && IsNumberType(ary_t.ElementType));
        }

        private static string FormatExpression(Expression expr)
        {
            // A new formatter is made per call; it is used only to build error messages.
            ExpressionFormatter formatter = new ExpressionFormatter();
            return formatter.Format(expr);
        }
    }
}
