/*
 * Splits a text that contains bracketed expressions into alternating literal pieces and parsed
 * Expressions. The base class's StartParse drives the scan, calling HandleLiteral for each plain
 * character and HandleBracketContent for each bracket body; this class buffers characters and cuts
 * a literal whenever an expression or the end of the text arrives.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace Velnonex.Script
{
    public class StringBuilderWithExpression : StringBuilderWithBracket
    {
        StringBuilder _literalBuilder;

        List<String> _literals;
        List<Expression> _expressions;

        public StringBuilderWithExpression()
        {
            _literalBuilder = new StringBuilder();
        }

        public List<String> Literals
        {
            get { return _literals; }
        }

        public List<Expression> Expressions
        {
            get { return _expressions; }
        }

        /// <summary>
        /// After Build, Literals has exactly one more entry than Expressions, and Literals[i] comes
        /// before Expressions[i]. Example: "{x}{y}" gives three empty literals and expressions x
        /// and y, and an empty text gives one empty literal.
        /// </summary>
        public StringBuilderWithExpression Build(Brarevan.ORT.ORText raw_text)
        {
            _literals = new List<string>();
            _expressions = new List<Expression>();
            this.StartParse(raw_text);
            if (_literalBuilder.Length > 0)
            {
                this.ClearLiteralBuilder();
            }
            else
            {
                _literals.Add("");
            }
            return this;
        }

        protected override void HandleBracketContent(string expr)
        {
            if (_literalBuilder.Length > 0)
            {
                ClearLiteralBuilder();
            }
            // An expression at the start, or two in a row, gets an empty literal in front so the
            // two lists stay aligned.
            if (_literals.Count == _expressions.Count)
            {
                _literals.Add("");
            }
            _expressions.Add(Expression.ParseExpression(expr));
        }

        protected override void HandleLiteral(char ch)
        {
            _literalBuilder.Append(ch);
        }

        void ClearLiteralBuilder()
        {
            _literals.Add(_literalBuilder.ToString());
            _literalBuilder.Remove(0, _literalBuilder.Length);
        }
    }
}
