/*
 * An invocable node with a Sequence slot built with Threshold.Fifty; only the Scalar constructor
 * sets HasInitializer, and resolving calls Interpreter.EvaluateWhileLoop.
 */
namespace till.runtime
{
    internal class Declaration : InvocableNode
    {
        internal Declaration() => Slot = new Sequence(Threshold.Fifty);
        internal Declaration(Scalar variable) : this() { this.Variable = variable; HasInitializer = true; }
        internal override Item ResolveSelf() => Interpreter.EvaluateWhileLoop(this);
        internal bool HasInitializer;
        internal Scalar Variable = null;
    }
}
