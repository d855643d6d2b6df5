/*
 * Climbs chains of Sequence objects through their Owner links, setting KeepLast or IsPending and
 * stopping at Mode thresholds; a null owner ends every walk.
 */
namespace till.runtime
{
    internal class ScopeWalker
    {
        internal static void MarkUpward(Sequence sequence)
        {
            if (sequence == null) return;

            sequence.KeepLast = true;

            // The first sequence with Mode at or above Fifty is marked too, and then the walk
            // stops.
            if (sequence.Mode >= Threshold.Fifty)
                return;
            MarkUpward(sequence.Owner);
        }

        internal static void MarkScope(Sequence sequence)
        {
            if (sequence == null) return;
            // At or below Twenty the walk marks and climbs. At Eighty it marks and stops. Any
            // other mode gets IsPending instead of KeepLast, and the walk stops.
            if (sequence.Mode <= Threshold.Twenty)
            {
                sequence.KeepLast = true;
                MarkScope(sequence.Owner);
            }
            else if (sequence.Mode == Threshold.Eighty)
                sequence.KeepLast = true;

            else
                sequence.IsPending = true;
        }

        internal static void MarkToBoundary(Sequence sequence)
        {
            if (sequence == null) return;
            sequence.KeepLast = true;
            if (sequence.Mode == Threshold.Eighty) return;
            MarkToBoundary(sequence.Owner);
        }

        internal static Scope FindTarget()
        {
            return Expression.Empty == null ? null : FindTarget(Expression.Empty.Owner);
        }

        /// <summary>
        /// Returns the Lookup of the nearest sequence, itself included, whose Mode is Eighty, or
        /// null if none is found.
        /// </summary>
        internal static Scope FindTarget(Sequence sequence)
        {
            if (sequence == null) return null;
            return sequence.Mode == Threshold.Eighty ? sequence.Lookup : FindTarget(sequence.Owner);
        }
    }
}
