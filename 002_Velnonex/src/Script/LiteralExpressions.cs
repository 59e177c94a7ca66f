/*
 * Four literal node types for the script expression tree: number, time, date and string, each
 * holding its literal text and handing itself to the matching visitor method when applied.
 */
namespace Velnonex.Script
{
    using Velnonex.Interacts;

    #region Trees

    public class LiteralNumberExpression : Expression
    {
        /// <summary>
        /// The text is stored exactly as passed to the constructor, without parsing or validation,
        /// so a null or malformed literal is kept as is.
        /// </summary>
        string _value;
        public LiteralNumberExpression (string value) { _value = value; }
        public string Value { get { return _value; } }
        /// <summary>
        /// Double dispatch: the node picks the visitor's LiteralNumber method, and that method's
        /// result of type T is returned unchanged.
        /// </summary>
        public override T Apply<T> (ExpressionVisitor<T> visitor)
        {
            return visitor.LiteralNumber (this);
        }
    }

    public class LiteralTimeExpression : Expression
    {
        string _value;
        public LiteralTimeExpression (string value) { _value = value; }
        public string Value { get { return _value; } }
        public override T Apply<T> (ExpressionVisitor<T> visitor)
        {
            return visitor.LiteralTime (this);
        }
    }

    public class LiteralDateExpression : Expression
    {
        string _value;
        public LiteralDateExpression (string value) { _value = value; }
        public string Value { get { return _value; } }
        public override T Apply<T> (ExpressionVisitor<T> visitor)
        {
            return visitor.LiteralDate (this);
        }
    }

    public class LiteralStringExpression : Expression
    {
        string _value;
        public LiteralStringExpression (string value) { _value = value; }
        public string Value { get { return _value; } }
        /// <summary>
        /// Dispatches to LiteralString; the number, time and date nodes differ only in which
        /// visitor method they call.
        /// </summary>
        public override T Apply<T> (ExpressionVisitor<T> visitor)
        {
            return visitor.LiteralString (this);
        }
    }

    #endregion //Trees
}
