/*
 * Builds the regular expressions the highlighter uses to find words, members, comment lines and
 * tokens. WholeWordPattern and WordPatternWithDot pass their word through EscapeLiteral first.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace till.runtime
{
    internal class SyntaxPatterns
    {
        /// <summary>
        /// Escapes the regex metacharacters in RegexSpecialChars; the closing brackets ] and } need
        /// no escape outside a class.
        /// </summary>
        internal static string EscapeLiteral(string literal)
        {
            string escaped = "";

            if(literal.Length == 1)
                return (RegexSpecialChars.Contains(literal) ? @"\" : "") + literal;

            foreach (var character in literal.ToCharArray())
            {
                var text = character.ToString();
                escaped += (RegexSpecialChars.Contains(text) ? @"\" : "") + text;
            }

            return escaped;
        }

        public static Regex WholeWordPattern(string word)
        {
            var escaped = EscapeLiteral(word);
            // Matches the word at the start of the text or after whitespace, followed by
            // whitespace or a dot. The lookarounds keep only the word in the match, so "print x"
            // yields "print" while "xprint x" yields nothing.
            return new Regex("(^" + escaped + "(?=[\\s.])" + "|" + "(?<=\\s)" + escaped + "(?=[\\s.]))");
        }

        public static Regex WordPatternWithDot(string word)
        {
            var escaped = EscapeLiteral(word);
            return new Regex("(^" + escaped + "(?=(\\s|\\.))" + "|" + "(?<=\\s)" + escaped + "(?=(\\s|\\.)))");
        }

        public static Regex MemberPattern(string word)
        {
            // The leading dot is part of the match, and the word must be followed by whitespace.
            return new Regex(@"\." + word + "(?=\\s)");
        }

        internal static string RegexSpecialChars = ".{[()+?*|\\^$";
        /// <summary>
        /// Matches a line feed that is not preceded by a carriage return.
        /// </summary>
        public static Regex LineBreakPattern = new Regex("(?<!\\r)\\n");
        /// <summary>
        /// Multiline makes ^ and $ apply per line, so each line whose first non-blank character is
        /// ≡ or ! matches as a whole.
        /// </summary>
        internal static Regex CommentLinePattern = new Regex(@"^\s*(≡|!).*$", RegexOptions.Multiline); // comments
        internal static Regex ModLinePattern = new Regex(@"^\s*#mod\s.*$", RegexOptions.Multiline);
        internal static Regex CommentPattern = new Regex(@"((≡|!).*(?=\n)|'[^']*')");
        internal static Regex TokenPattern = new Regex(@"\w+|'[\w ]");
    }
}
