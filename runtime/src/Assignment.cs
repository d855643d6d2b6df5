namespace till.runtime
{
    internal class Assignment : Expression
    {
        /// <summary>
        /// Evaluation is routed through Interpreter.EvaluateBinary with this node.
        /// </summary>
        internal override Item ResolveSelf() => Interpreter.EvaluateBinary(this);
        /// <summary>
        /// The node takes the new owner, and the Target subtree is run against it; Operand is not.
        /// </summary>
        internal override void SetOwner(Sequence owner) { base.SetOwner(owner); TextRules.ExecuteStatement(Target, owner); }
        internal Group Kind;
        internal Expression Operand = null;
        internal Expression Target = null;
    }
}
