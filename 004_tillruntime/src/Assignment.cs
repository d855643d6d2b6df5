namespace till.runtime
{
    internal class Assignment : Expression
    {
        /// <summary>
        /// Evaluation is routed through Interpreter.EvaluateBinary with this node.
        /// </summary>
        internal override Item ResolveSelf() => Interpreter.EvaluateBinary(this);
        /// <summary>
        /// Only the Target subtree is run against the new owner; Operand is not.
        /// </summary>
        internal override void SetOwner(Sequence owner) => TextRules.ExecuteStatement(Target, owner);
        internal Group Kind;
        internal Expression Operand = null;
        internal Expression Target = null;
    }
}
