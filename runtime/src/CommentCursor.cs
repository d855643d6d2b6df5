/*
 * Records the start and inclusive end index of each ValueFormatter.TokenPattern match in a text.
 * For matches given in ascending index order, it then answers whether each one begins outside all
 * of those spans.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace till.runtime
{
    internal class CommentCursor
    {
        int position;
        readonly int count;
        bool exhausted;
        readonly List<int> starts = new List<int>();
        readonly List<int> ends = new List<int>();

        internal CommentCursor(string text)
        {
            foreach (Match match in ValueFormatter.TokenPattern.Matches(text))
            {
                starts.Add(match.Index);
                ends.Add(match.Index + match.Length - 1);
            }

            count = starts.Count;
            Reset();
        }

        internal void Reset()
        {
            position = 0;
            exhausted = position == count;
        }

        internal bool IsInComment(Match match)
        {
            if (exhausted) return true;

            // The position only moves forward, so matches must arrive in ascending order and Reset
            // must come before a new pass. With one span [5..9], a match at 3 gives true, a match
            // at 7 gives false, and a match at 12 runs past the last span and gives true from then
            // on.
            while (match.Index > ends[position])
                if (exhausted = ++position == count)
                    return true;

            return match.Index < starts[position];
        }
    }
}
