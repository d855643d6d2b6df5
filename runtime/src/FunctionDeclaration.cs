/*
 * An expression node carrying a GroupItem, parameter types, a body and flags; resolving it passes
 * the node to Interpreter.EvaluateListAppend.
 */
namespace till.runtime
{
    internal class FunctionDeclaration : Expression
    {
        internal override Item ResolveSelf() => Interpreter.EvaluateListAppend(this);
        internal GroupItem List = null;
        internal System.Collections.Generic.List<Item> ParameterTypes;
        internal bool IsEnabled = true;
        internal bool IsGenerator = false, IsReturning = false;
        internal Expression Body = null;
    }
}
