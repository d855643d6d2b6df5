/*
 * An expression node that owns a Calculator and resolves through Interpreter.EvaluateLiteral.
 */
namespace till.runtime
{
    internal class CalculationNode : Expression
    {
        internal override Item ResolveSelf() => Interpreter.EvaluateLiteral(this);
        internal Calculator Engine = new Calculator();
    }
}
