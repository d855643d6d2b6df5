using System.Collections.Generic;
using System.Text;

namespace till.runtime
{
    /// <summary>
    /// One source line split into cells, or one composed scope. Tokens holds every cell in order;
    /// Words holds the cells that still need binding: plain words, and operator cells that are
    /// openers.
    /// </summary>
    internal class Clause
    {
        /// <summary>A blank line: primitive, so it is emitted as it is and never parsed.</summary>
        internal static Clause Empty => new Clause("", "", 1);

        internal string Source;
        internal string Body;
        /// <summary>The leading indentation of the source line, printed before the statement.</summary>
        internal string Name;

        internal LinkedList<Cell> Tokens = new LinkedList<Cell>();
        internal LinkedList<Cell> Words = new LinkedList<Cell>();
        internal LinkedList<Clause> SubClauses = new LinkedList<Clause>();

        internal bool IsPrimitive;
        internal bool IsVariable;
        internal bool IsRecursive;
        internal bool IsInline;
        internal bool IsDirty;
        internal bool IsDeferred;
        internal bool IsExported;
        internal bool IsHiddenClause;
        internal bool IsConstant;
        internal bool IsCompiled;
        internal bool IsFlagged;
        internal bool IsLocked;
        internal bool IsPublic;
        internal bool IsTerminal;

        internal Symbol Owner;
        internal Queue<CellSlot> Pending;

        internal Clause() { }

        /// <summary>
        /// Kind 0 is an ordinary line, split into cells; kind 1 (include, comment, blank) is
        /// primitive and has no cells; kind 2 is a marker line, one cell holding the marker.
        /// </summary>
        internal Clause(string source, string body, int kind)
        {
            Source = source;
            Body = body;
            Name = source.Substring(0, source.Length - source.TrimStart().Length);
            if (kind == 1) IsPrimitive = true;
            else if (kind == 2) Tokens.AddLast(new Cell(body, true));
            else Split(body);
        }

        /// <summary>
        /// Splits at white space; a 'quoted' text, spaces included, is one literal cell, and an
        /// unquoted comment mark ends the line.
        /// </summary>
        void Split(string body)
        {
            StringBuilder word = new StringBuilder();
            for (int pos = 0; pos < body.Length; pos++)
            {
                char c = body[pos];
                if (c == '\'')
                {
                    int end = body.IndexOf('\'', pos + 1);
                    if (end < 0) throw ScriptException.CreateMissingQuoteError(Source);
                    AddWord(word);
                    Tokens.AddLast(Cell.FromScalarText(body.Substring(pos, end - pos + 1)));
                    pos = end;
                }
                else if (c == '≡' || c == '!') break;
                else if (char.IsWhiteSpace(c)) AddWord(word);
                else word.Append(c);
            }
            AddWord(word);
        }

        void AddWord(StringBuilder word)
        {
            if (word.Length == 0) return;
            string text = word.ToString();
            word.Clear();
            if (OperatorTable.Delimiters.Contains(text) || OperatorTable.CompoundSymbols.Contains(text))
            {
                Cell cell = OperatorTable.TokenFactories[text].Create();
                Tokens.AddLast(cell);
                if (cell.IsOpener) Words.AddLast(cell);
            }
            else
            {
                Cell cell = Cell.FromText(text);
                Tokens.AddLast(cell);
                Words.AddLast(cell);
            }
        }
    }

    /// <summary>An if or loop marker of a line and how the brackets around it bind.</summary>
    internal class CellSlot
    {
        internal Cell Cell;
        internal bool IsLocked;
        internal bool IsVisible;
    }

    /// <summary>One emitted statement: raw text, or copies of a clause's cells.</summary>
    internal class ReportLine
    {
        internal string Label;
        internal bool IsText;
        internal string Text;
        internal List<Cell> Cells = new List<Cell>();
        internal int Index;

        internal ReportLine() { }

        internal ReportLine(string text)
        {
            IsText = true;
            Text = text;
        }
    }
}
