/*
 * A SlotReference with an extra Operand, resolved through Interpreter.EvaluateListAddRemove
 * instead of EvaluateListFind.
 */
namespace till.runtime
{
    internal class IndirectReference : SlotReference
    {
        internal IndirectReference(GroupItem owner) : base(owner) { }
        internal override Item ResolveSelf() => Interpreter.EvaluateListAddRemove(this);
        internal Expression Operand = null;
    }
}
