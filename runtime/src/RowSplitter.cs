using System.Collections.Generic;

namespace till.runtime
{
    /// <summary>
    /// The rows and definitions of one file: Rows holds the lines before its first definition,
    /// Overflow the first definition and everything after it.
    /// </summary>
    internal class RowSplitter
    {
        internal string Tag;
        /// <summary>Only the top-level script keeps its include lines.</summary>
        internal bool IncludeHeaders;
        internal List<Clause> Rows = new List<Clause>();
        internal List<Clause> Overflow = new List<Clause>();
        internal Dictionary<string, Symbol> Lookup = new Dictionary<string, Symbol>();
        /// <summary>The first definition when it takes no parameters.</summary>
        internal Clause EntryClause;

        internal void CopyFiltered(LinkedList<Clause> lines)
        {
            foreach (Clause line in lines)
                if (IncludeHeaders || !line.Body.StartsWith("#")) Rows.Add(line);
        }

        internal void SplitAtMarker()
        {
            int first = Rows.FindIndex(row => row.IsVariable);
            if (first < 0) return;
            Overflow.AddRange(Rows.GetRange(first, Rows.Count - first));
            Rows.RemoveRange(first, Rows.Count - first);
        }
    }
}
