/*
 * An expression naming a Scalar variable plus an optional subscript expression; resolving it calls
 * Interpreter.EvaluateAssignment with this node.
 */
namespace till.runtime
{
    internal class VariableReference : Expression
    {
        internal VariableReference() { }
        internal VariableReference(Scalar variable) => this.Variable = variable;
        internal override Item ResolveSelf() => Interpreter.EvaluateAssignment(this);
        internal Expression Subscript = null;
        internal Scalar Variable = null;
    }
}
