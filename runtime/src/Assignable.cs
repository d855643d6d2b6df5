/*
 * SetOwner gives Place the new owner, then runs the Right subtree of a CompareExpression or the
 * Operand of a TruthTest against it; other Place kinds change only their owner.
 */
namespace till.runtime
{
    internal class Assignable : Expression
    {
        internal override void SetOwner(Sequence owner)
        {
            Place.Owner = owner;
            if (Place is CompareExpression) TextRules.ExecuteStatement((Place as CompareExpression).Right, owner);
            else if (Place is TruthTest) TextRules.ExecuteStatement((Place as TruthTest).Operand, owner);
        }
        internal Assignable() { }
        internal bool IsLocal, IsGlobal, IsArray;
        internal Condition Place = null;
    }
}
