/*
 * Addresses one child of a GroupItem by position, either fixed in Index when IsIndexed or worked
 * out from Source on demand by TryGetIndex.
 */
namespace till.runtime
{
    internal class SlotReference : Expression
    {
        internal GroupItem List;
        internal int Index = 0;
        internal Expression Source = null;
        internal bool IsAssigned = true;
        internal bool IsIndexed = false, IsResolved = false, IsDeferred = false, IsCached = false, IsDirty = false;

        internal SlotReference(GroupItem owner) => this.List = owner;
        /// <summary>
        /// Returns false with num at -1 when Source does not yield an integer scalar; a valid
        /// integer outside 0 to Children.Count - 1 throws instead, for example 3 against three
        /// children.
        /// </summary>
        internal bool TryGetIndex(out int num)
        {
            bool result = true;
            num = -1;
            if (IsIndexed) num = Index;
            else
            {
                Scalar t = null;
                if (Source is Scalar) t = Source as Scalar;
                else t = Source.ResolveSelf() as Scalar;
                if (t != null && ScalarFactory.IsIntScalar(t) == true) num = ScalarFactory.ScalarToInt(t);
                else result = false;
            }
            if (result == true && (num < 0 || num >= List.Children.Count))
                throw ScriptException.CreateIndexError(List, num);
            return result;
        }
        internal void Bind(Expression operand)
        {
            IsAssigned = true;
            // A visible scalar fixes the index now; any other operand, or a scalar that is not
            // visible, is kept as Source and resolved at each TryGetIndex.
            if (operand is Scalar)
                if (IsIndexed = (operand as Scalar).IsVisible) Index = ScalarFactory.ScalarToInt(operand as Scalar);
                else Source = operand;
            else Source = operand;
        }
        internal override Item ResolveSelf() => Interpreter.EvaluateListFind(this);
    }
}
