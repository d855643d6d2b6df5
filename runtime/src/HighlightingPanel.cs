/*
 * Colours the panel's text with successive regex passes. All text is first reset to the symbol
 * font in brown. Each group of names is then searched word by word and styled, and later passes
 * override earlier ones where they overlap. A CommentCursor built once from the text filters the
 * matches, so only those for which IsInComment returns true are styled. Whole comment lines and
 * #mod lines are styled last and override every colour set before them.
 */
using System;
using System.Text.RegularExpressions;
using System.Drawing;

namespace till.runtime
{
    public class HighlightingPanel : RoundedTextPanel
    {
        public bool IsInitial, IsLocked;

        public override string Content
        {
            get
            {
                return Editor.Text;
            }

            set
            {
                // The added newline gives a word at the very end of the text the trailing
                // whitespace that the word patterns' lookahead requires.
                Editor.Text = value + Environment.NewLine;

                // The first assignment after construction only clears IsInitial; each later one
                // sets the off-white background on both editor and panel and repaints.
                if (IsInitial)
                    IsInitial = false;

                else
                {
                    Editor.BackColor = AppSettings.OffWhiteBackground;
                    BackgroundColor = AppSettings.OffWhiteBackground;
                    Invalidate();
                }
            }
        }

        public HighlightingPanel(int x, int y, int width, int height) : base(x, y, width, height, AppSettings.OffWhiteBackground)
        {
            IsInitial = true;
            IsLocked = false;
        }

        public void Highlight()
        {
            Editor.SelectAll();
            Editor.SelectionFont = AppSettings.SymbolFont;
            Editor.SelectionColor = AppSettings.Brown;

            // Built once, because Highlight only changes formatting and the spans stay valid. Each
            // pass below calls Reset, because the cursor only moves forward and every word's
            // matches start again from the beginning of the text.
            var cursor = new CommentCursor(Editor.Text);

            foreach (var word in Builtins.ConstantNames)
            {
                cursor.Reset();

                // Regex matches come in ascending index order, as the cursor requires.
                foreach (Match match in SyntaxPatterns.WholeWordPattern(word).Matches(Editor.Text))

                    if (cursor.IsInComment(match))
                        ApplyMatchStyle(match, AppSettings.DeepNavy, true);
            }

            foreach (var word in OperatorTable.KnownOperators)
            {
                cursor.Reset();
                foreach (Match match in SyntaxPatterns.WholeWordPattern(word).Matches(Editor.Text))
                    if (cursor.IsInComment(match))
                        ApplyMatchStyle(match, AppSettings.SeaGreen);
            }

            foreach (var word in Builtins.BuiltinNames)
            {
                cursor.Reset();
                foreach (Match match in SyntaxPatterns.WholeWordPattern(word).Matches(Editor.Text))
                    if (cursor.IsInComment(match))
                        ApplyMatchStyle(match, AppSettings.DeeperNavy, true);
            }

            // low priority

            foreach (var word in SymbolTable.Executor.Scopes.Keys)
            {
                cursor.Reset();
                foreach (Match match in SyntaxPatterns.WholeWordPattern(word).Matches(Editor.Text))
                    if (cursor.IsInComment(match))
                        ApplyMatchStyle(match, AppSettings.DarkGreen, true);
            }

            foreach (var item in SymbolTable.TypeNames)
            {
                cursor.Reset();
                // Null names are skipped because the pattern builders pass the word to
                // EscapeLiteral, which reads its Length.
                if (item != null)
                    foreach (Match match in SyntaxPatterns.WordPatternWithDot(item).Matches(Editor.Text))
                        if (cursor.IsInComment(match))
                            ApplyMatchStyle(match, AppSettings.NavyBlue);
            }

            foreach (var item in SymbolTable.RuntimeValues.Values)
            {
                cursor.Reset();
                var name =  item.Name;
                if (name != null)
                    foreach (Match match in SyntaxPatterns.WordPatternWithDot(name).Matches(Editor.Text))
                        if (cursor.IsInComment(match))
                            ApplyMatchStyle(match, AppSettings.NavyBlue);
            }

            foreach (var item in SymbolTable.ListValues)
            {
                cursor.Reset();
                var name =  item.Name;
                if (name != null)
                    foreach (Match match in SyntaxPatterns.WordPatternWithDot(name).Matches(Editor.Text))
                        if (cursor.IsInComment(match))
                            ApplyMatchStyle(match, AppSettings.NavyBlue);
            }

            foreach (var item in SymbolTable.DictValues)
            {
                cursor.Reset();
                var name =  item.Name;
                if (name != null)
                    foreach (Match match in SyntaxPatterns.WordPatternWithDot(name).Matches(Editor.Text))
                        if (cursor.IsInComment(match))
                            ApplyMatchStyle(match, AppSettings.NavyBlue);
            }
            // end of low priority

            foreach (var word in ScriptHost.Parser.KnownNames)
            {
                cursor.Reset();
                foreach (Match match in SyntaxPatterns.WholeWordPattern(word).Matches(Editor.Text))
                    if (cursor.IsInComment(match))
                        ApplyMatchStyle(match, AppSettings.SteelBlue, true);
            }

            foreach (var word in SymbolTable.ModuleNames)
            {
                cursor.Reset();
                // MemberPattern includes the leading dot in the match, so the dot is coloured
                // along with the name.
                foreach (Match match in SyntaxPatterns.MemberPattern(word).Matches(Editor.Text))
                    if (cursor.IsInComment(match))
                        ApplyMatchStyle(match, AppSettings.RoyalBlue);
            }

            foreach (var word in SymbolTable.LibraryNames)
            {
                cursor.Reset();
                foreach (Match match in SyntaxPatterns.MemberPattern(word).Matches(Editor.Text))
                    if (cursor.IsInComment(match))
                        ApplyMatchStyle(match, AppSettings.RoyalBlue, true);
            }

            // comments

            foreach (Match match in SyntaxPatterns.CommentLinePattern.Matches(Editor.Text))
            {
                Editor.Select(match.Index, match.Length);
                Editor.SelectionFont = AppSettings.SymbolFontSmallItalic;
                Editor.SelectionColor = AppSettings.Gray;
            }

            foreach (Match match in SyntaxPatterns.ModLinePattern.Matches(Editor.Text))
            {
                Editor.Select(match.Index, match.Length);
                Editor.SelectionFont = AppSettings.SymbolFontItalic;
                Editor.SelectionColor = AppSettings.SteelBlue;
            }
        }

        /// <summary>
        /// Without bold, the font is left as it was, so a word already made bold by an earlier pass
        /// stays bold when a later non-bold pass recolours it.
        /// </summary>
        internal void ApplyStyle(int start, int length, Color color, bool bold = false)
        {
            Editor.Select(start, length);
            Editor.SelectionColor = color;
            if (!bold) return;

            Editor.SelectionFont = AppSettings.SymbolFontBold;
        }

        internal void ApplyMatchStyle(Match match, Color color, bool bold = false)
        {
            ApplyStyle(match.Index, match.Length, color, bold);
        }

        /// <summary>
        /// Highlight must come after, because it styles the text that assigning Content has just
        /// replaced.
        /// </summary>
        public void SetHighlightedText(string text)
        {
            Content = text;
            Highlight();
        }
    }
}
