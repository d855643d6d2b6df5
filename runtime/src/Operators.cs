/*
 * Holds the literal spellings of the script's operators and punctuation, often in both an ASCII
 * form and a symbol form. Only the values are shown here, with no rules for their use. Some
 * constants are prefixes of others, for example Minus of Decrement and of RightArrow,
 * RightTriangle of DoubleRightTriangle, and RightArrow of DoubleArrow. Text matched by prefix
 * against them must therefore try the longer spelling first.
 */
namespace till.runtime
{
    internal class Operators
    {
        internal const string Hash = "#";
        internal const string Equivalent = "≡";
        internal const string Bang = "!";
        internal const string Guillemet = "»";
        internal const string Colon = ":";
        internal const string Dot = ".";
        /// <summary>
        /// ScalarFactory.AssignParsedText reads this single character as the literal true and
        /// FormSymbol as false.
        /// </summary>
        internal const string TabSymbol = "ｔ";
        /// <summary>
        /// A two-character sequence, backslash then t, not a tab character. FormEscape follows the
        /// same pattern.
        /// </summary>
        internal const string TabEscape = "\\t";
        internal const string FormSymbol = "ｆ";
        internal const string FormEscape = "\\f";
        internal const string LeftTriangle = "◄";
        internal const string LeftArrow = "<-";
        internal const string DoubleRightTriangle = "►►";
        internal const string RightTriangle = "►";
        internal const string RightArrow = "->";
        internal const string CaretSymbol = "ᐤ";
        internal const string Caret = "^";
        internal const string ShiftUp = "⇧";
        internal const string PercentTilde = "%~";
        internal const string DoubleCross = "✖✖";
        internal const string Cross = "✖";
        internal const string Percent = "%";
        internal const string Question = "?";
        internal const string Exchange = "⇋";
        internal const string Backslash = "\\";
        internal const string Tilde = "~";
        internal const string OpenParen = "(";
        internal const string CloseParen = ")";
        internal const string OpenBracket = "[";
        internal const string CloseBracket = "]";
        internal const string OpenBrace = "{";
        internal const string CloseBrace = "}";
        internal const string Increment = "++";
        internal const string Plus = "+";
        internal const string Decrement = "--";
        internal const string Minus = "-";
        internal const string DoubleBullet = "••";
        internal const string DoubleStar = "**";
        internal const string Bullet = "•";
        internal const string Star = "*";
        internal const string DoubleDivideSymbol = "÷÷";
        internal const string DoubleSlash = "//";
        internal const string DivideSymbol = "÷";
        internal const string Slash = "/";
        internal const string Greater = ">";
        internal const string GreaterOrEqual = ">=";
        internal const string Equal = "=";
        internal const string LessOrEqual = "<=";
        internal const string Less = "<";
        /// <summary>
        /// The empty string, kept with the other spellings.
        /// </summary>
        internal const string EmptyText = "";
        internal const string DoubleArrow = "->->";
        internal const string DoublePercent = "%%";
        internal const string Comma = ",";
        internal const string Quote = "'";
        internal const string Backtick = "`";
        /// <summary>
        /// Same value as Question. QuestionFullWidth is a separate, non-ASCII character.
        /// </summary>
        internal const string QuestionAscii = "?";
        internal const string QuestionFullWidth = "？";
    }
}
