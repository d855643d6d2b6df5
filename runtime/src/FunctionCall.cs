/*
 * A named expression with an ordered argument list, resolved by handing itself to
 * Interpreter.EvaluateListLiteral.
 */
namespace till.runtime
{
    internal class FunctionCall : Expression
    {
        internal FunctionCall(string name) : base(name) { }
        internal override Item ResolveSelf() => Interpreter.EvaluateListLiteral(this);
        internal System.Collections.Generic.List<Expression> Arguments = new System.Collections.Generic.List<Expression>();
    }
}
