/*
 * Holds the static lookup tables that turn operator text into configured cells: lists of one- and
 * two-character symbols, merge tables that join neighbouring symbols into one canonical glyph,
 * aliases from ASCII spellings to those glyphs, and two parallel handler tables keyed by canonical
 * glyph. TokenFactories builds a fresh Cell for a glyph, while TokenMutators rewrites a given Cell
 * in place and returns null. Delimiters, CompoundSymbols and both handler tables are only partly
 * filled here. InitializeTables extends the two lists and copies handlers onto alias keys, so
 * those tables are incomplete until it has run.
 */
using System.Collections.Generic;

namespace till.runtime {
    internal partial class OperatorTable {

        /// <summary>
        /// The four single arithmetic glyphs, in the same order as their doubled forms in
        /// DoubledOperators. InitializeTables appends them to Delimiters, which is why they are not
        /// written into that list directly.
        /// </summary>
        internal static List<string> BinaryOperators = new List<string> () {
            "+", "-", "•", "÷"
        };

        /// <summary>
        /// Each entry is its BinaryOperators counterpart written twice. InitializeTables appends
        /// these to CompoundSymbols, keeping every entry there two characters long.
        /// </summary>
        internal static List<string> DoubledOperators = new List<string> () {
            "++", "--", "••", "÷÷"
        };

        /// <summary>
        /// Interleaves each single arithmetic glyph with its doubled form, so it holds exactly the
        /// eight entries of BinaryOperators and DoubledOperators together.
        /// </summary>
        internal static List<string> AllOperators = new List<string> () {
            "+", "++", "-", "--", "•", "••", "÷", "÷÷"
        };

        /// <summary>
        /// The one-character comparisons. InitializeTables appends them to Delimiters, and that is
        /// the only way "=", "&lt;" and "&gt;" get into that list.
        /// </summary>
        internal static List<string> SingleComparisons = new List<string> () {
            "=", "<", ">"
        };

        /// <summary>
        /// The two-character comparisons, appended to CompoundSymbols by InitializeTables; each is
        /// also the result OperatorMerges gives for "&lt;" or "&gt;" followed by "=".
        /// </summary>
        internal static List<string> CompoundComparisons = new List<string> () {
            "<=", ">="     
        };

        /// <summary>
        /// Lists canonical spellings only: no SymbolAliases key such as "*" or "-&gt;" appears,
        /// while their targets "•" and "►" do. "." and "," have handlers in both handler tables yet
        /// are not listed here.
        /// </summary>
        internal static List<string> KnownOperators = new List<string> () {
            "≡", "»", "ｔ", "ｆ", "◄", "►", "►►", "ᐤ", "⇧", "✖", "✖✖", "?", "⇋", "~", "(", ")", "[", "]", "{", "}", 
            "+", "-", "•", "÷", "++", "--", "••", "÷÷", ">", ">=", "=", "<=", "<"
        };

        /// <summary>
        /// Every entry is a single character, and the list mixes canonical glyphs with ASCII
        /// spellings such as ":", backslash, "%", "*" and "/", which are SymbolAliases keys. After
        /// InitializeTables it also holds "+", "-", "•", "÷", "=", "&lt;" and "&gt;"; "." has
        /// handlers but is never added.
        /// </summary>
        internal static List<string> Delimiters = new List<string> () {
            "»", ":", "?", "⇋", "\\", "~", "✖", "%", "⇧", "ｔ", "ｆ", "◄", "►", "*", "/", "(", ")", ",", "[", "]", "{", "}"

        };

        /// <summary>
        /// Every entry is exactly two characters, both before and after InitializeTables adds the
        /// doubled arithmetic operators, "&lt;=" and "&gt;=". The ASCII entries "%~", "%%",
        /// backslash-t, backslash-f, "&lt;-" and "-&gt;" are SymbolAliases keys, while the
        /// four-character alias "-&gt;-&gt;" is not listed.
        /// </summary>
        internal static List<string> CompoundSymbols = new List<string> () {
            "%~", "✖✖", "%%", "\\t", "\\f", "<-", "->", "►►"
        };

        /// <summary>
        /// The outer key is one character and the inner key three more. Joined, "-" and "&gt;-&gt;"
        /// spell "-&gt;-&gt;", which SymbolAliases also maps to "►►".
        /// </summary>
        internal static Dictionary<string, Dictionary<string, string>> ThreeCharReplacements = new Dictionary<string, Dictionary<string, string>> () {
            {
                "-",
                new Dictionary<string, string> () {
                    { ">->", "►►" }
                }
            }
        };

        /// <summary>
        /// Maps a first symbol and the symbol after it to one merged canonical glyph. For example,
        /// "-" then "&gt;" gives "►", and backslash then "t" gives "ｔ". Every result has its own
        /// entry in TokenFactories and TokenMutators. The ASCII pairs agree with SymbolAliases:
        /// "**", "//", "&lt;-", "-&gt;", "%%" and "%~" reach the same glyph either way. A pair with
        /// no entry, such as "=" then "=", is not merged by this table.
        /// </summary>
        internal static Dictionary<string, Dictionary<string, string>> OperatorMerges = new Dictionary<string, Dictionary<string, string>> () {
            {
                "+",
                new Dictionary<string, string> () {
                    { "+", "++" }
                }
            },
            {
                "-",
                new Dictionary<string, string> () {
                    { "-", "--" },
                    { ">", "►" }
                }
            },
            {
                "•",
                new Dictionary<string, string> () {
                    { "•", "••" }
                }
            },
            {
                "*",
                new Dictionary<string, string> () {
                    { "*", "••" }
                }
            },
            {
                "÷",
                new Dictionary<string, string> () {
                    { "÷", "÷÷" }
                }
            },
            {
                "/",
                new Dictionary<string, string> () {
                    { "/", "÷÷" }
                }
            },
            {
                "<",
                new Dictionary<string, string> () {
                    { "=", "<=" },
                    { "-", "◄" }
                }
            },
            {
                ">",
                new Dictionary<string, string> () {
                    { "=", ">=" }
                }
            },
            {
                "\\",
                new Dictionary<string, string> () {
                    { "t", "ｔ" },
                    { "f", "ｆ" }
                }
            },
            {
                "%",
                new Dictionary<string, string> () {
                    { "%", "✖✖" },
                    { "~", "⇧" }
                }
            }
        };

        /// <summary>
        /// Maps ASCII spellings to canonical glyphs in one step: no value is itself a key, so
        /// ResolveAlias needs only a single lookup. Every value must already be a key of
        /// TokenFactories and TokenMutators, and no alias may be one. InitializeTables indexes both
        /// tables by the value and then Adds the alias, so a missing target throws
        /// KeyNotFoundException and a clash throws ArgumentException.
        /// </summary>
        internal static Dictionary<string, string> SymbolAliases = new Dictionary<string, string> () {
            { ":", "»" },
            { "\\", "⇋" },
            { "%", "✖" },
            { "%~", "⇧" },
            { "%%", "✖✖" },
            { "\\t", "ｔ" },
            { "\\f", "ｆ" },
            { "<-", "◄" },
            { "->", "►" },
            { "->->", "►►" },
            { "*", "•" },
            { "/", "÷" },
            { "**", "••" },
            { "//", "÷÷" }
        };

        /// <summary>
        /// Holds one handler per canonical glyph, and each lambda builds a new Cell on every call,
        /// so no two calls return the same cell. InitializeTables adds the alias keys, which reuse
        /// their targets' handler objects. The keys must stay identical to those of TokenMutators,
        /// which raises the same flags on an existing cell.
        /// </summary>
        internal static Dictionary<string, TokenHandler> TokenFactories = new Dictionary<string, TokenHandler> () {
            {
                ".",
                new TokenHandler (() => {
                    // Marked only by IsDot; "." appears in none of the symbol lists above.
                    return new Cell (".", true) {
                        IsDot = true
                    };
                })
            },
            {
                "=",
                new TokenHandler (() => {
                    // The comparison entries keep one distinct zone each, from Greater for ">" to
                    // Less for "<"; two comparisons sharing a zone would become indistinguishable
                    // by zone.
                    return new Cell ("=", true) {
                        IsComparison = true,
                        IsEquality = true,
                        ComparisonZone = Pane.Equal
                    };
                })
            },
            {
                "<",
                new TokenHandler (() => {
                    // Carries no IsEquality; "=" is the only entry that sets it, in both handler
                    // tables.
                    return new Cell ("<", true) {
                        IsComparison = true,
                        ComparisonZone = Pane.Less
                    };
                })
            },
            {
                "<=",
                new TokenHandler (() => {
                    // Unlike "=", the two-character comparisons leave IsEquality unset and differ
                    // from "<" and ">" only by ComparisonZone.
                    return new Cell ("<=", true) {
                        IsComparison = true,
                        ComparisonZone = Pane.LessOrEqual
                    };
                })
            },
            {
                ">",
                new TokenHandler (() => {
                    return new Cell (">", true) {
                        IsComparison = true,
                        ComparisonZone = Pane.Greater
                    };
                })
            },
            {
                ">=",
                new TokenHandler (() => {
                    return new Cell (">=", true) {
                        IsComparison = true,
                        ComparisonZone = Pane.GreaterOrEqual
                    };
                })
            },
            {
                "»",
                new TokenHandler (() => {
                    // Once InitializeTables has run, the ":" alias reaches this same handler.
                    return new Cell ("»", true) {
                        IsChevron = true
                    };
                })
            },
            {
                "?",
                new TokenHandler (() => {
                    // "?" and "~" are the only entries flagged IsSeparator.
                    return new Cell ("?", true) {
                         IsQuestion = true,
                         IsSeparator = true
                    };
                })
            },
            {
                "⇋",
                new TokenHandler (() => {
                    // This is the target of the backslash alias.
                    return new Cell ("⇋", true) {
                        IsElseMarker = true
                    };
                })
            },
            {
                "~",
                new TokenHandler (() => {
                    // Shares IsSeparator with "?" but differs from it by IsTilde.
                    return new Cell ("~", true) {
                        IsTilde = true,
                        IsSeparator = true
                    };
                })
            },
            {
                "✖",
                new TokenHandler (() => {
                    // All three stage markers set IsStageMarker and differ only in which of
                    // IsBegin, IsMiddle or IsEnd is raised.
                    return new Cell ("✖", true) {
                        IsStageMarker = true,
                        IsBegin = true
                    };
                })
            },
            {
                "⇧",
                new TokenHandler (() => {
                    // Reached from "%~" through SymbolAliases, or from "%" followed by "~" through
                    // OperatorMerges.
                    return new Cell ("⇧", true) {
                        IsStageMarker = true,
                        IsMiddle = true
                    };
                })
            },
            {
                "✖✖",
                new TokenHandler (() => {
                    // The doubled "%%" resolves here, both as an alias and as a merge of two "%".
                    return new Cell ("✖✖", true) {
                        IsStageMarker = true,
                        IsEnd = true
                    };
                })
            },
            {
                "ｔ",
                new TokenHandler (() => {
                    // Built with the text-less constructor, then given its text and TrueScalar, so
                    // the cell carries a value and not just a flag.
                    var cell = new Cell (true);
                    cell.SetText ("ｔ");
                    cell.SetScalar (ScalarFactory.TrueScalar);
                    cell.IsTrue = true;
                    return cell;
                })
            },
            {
                "ｆ",
                new TokenHandler (() => {
                    // Mirrors the true entry, using FalseScalar and IsFalse instead.
                    var cell = new Cell (true);
                    cell.SetText ("ｆ");
                    cell.SetScalar (ScalarFactory.FalseScalar);
                    cell.IsFalse = true;
                    return cell;
                })
            },
            {
                "◄",
                new TokenHandler (() => {
                    // The left arrow is the only arrow flagged IsOpener, like "[" and "{"; "(" is
                    // not flagged IsOpener.
                    return new Cell ("◄", true) {
                        IsOpener = true,
                        IsArrow = true,
                        IsLeftArrow = true
                    };
                })
            },
            {
                "►",
                new TokenHandler (() => {
                    // The right arrows have IsArrow without IsOpener; "►" and "►►" differ by
                    // IsRightArrow versus IsDoubleRightArrow.
                    return new Cell ("►", true) {
                        IsArrow = true,
                        IsRightArrow = true
                    };
                })
            },
            {
                "►►",
                new TokenHandler (() => {
                    // Reached from "->->" through SymbolAliases, or from "-" followed by ">->"
                    // through ThreeCharReplacements.
                    return new Cell ("►►", true) {
                        IsArrow = true,
                        IsDoubleRightArrow = true
                    };
                })
            },
            {
                "+",
                new TokenHandler (() => {
                    // The four single operators are the only ones flagged IsBinaryArithmetic; the
                    // doubled forms from AddInPlace to DivideInPlace carry only IsArithmetic.
                    return new Cell ("+", true) {
                        IsArithmetic = true,
                        IsBinaryArithmetic = true,
                        OperatorGroup = Group.Add,
                        IsPlus = true
                    };
                })
            },
            {
                "-",
                new TokenHandler (() => {
                    // Each single operator pairs its group with one specific flag, here IsMinus
                    // with Group.Subtract.
                    return new Cell ("-", true) {
                        IsArithmetic = true,
                        IsBinaryArithmetic = true,
                        OperatorGroup = Group.Subtract,
                        IsMinus = true
                    };
                })
            },
            {
                "•",
                new TokenHandler (() => {
                    // Target of the "*" alias, so ASCII multiplication builds this same cell.
                    return new Cell ("•", true) {
                        IsArithmetic = true,
                        IsBinaryArithmetic = true,
                        OperatorGroup = Group.Multiply,
                        IsMultiply = true
                    };
                })
            },
            {
                "÷",
                new TokenHandler (() => {
                    // Target of the "/" alias, so "÷" and "/" yield identical cells.
                    return new Cell ("÷", true) {
                        IsArithmetic = true,
                        IsBinaryArithmetic = true,
                        OperatorGroup = Group.Divide,
                        IsDivide = true
                    };
                })
            },
            {
                "++",
                new TokenHandler (() => {
                    // AddInPlace to DivideInPlace mirror Add to Divide for the doubled forms, so each
                    // arithmetic operator keeps its own group.
                    return new Cell ("++", true) {
                        IsArithmetic = true,
                        OperatorGroup = Group.AddInPlace
                    };
                })
            },
            {
                "--",
                new TokenHandler (() => {
                    return new Cell ("--", true) {
                        IsArithmetic = true,
                        OperatorGroup = Group.SubtractInPlace
                    };
                })
            },
            {
                "••",
                new TokenHandler (() => {
                    // Reached from "**" by alias, or by merging "*" or "•" with itself.
                    return new Cell ("••", true) {
                        IsArithmetic = true,
                        OperatorGroup = Group.MultiplyInPlace
                    };
                })
            },
            {
                "÷÷",
                new TokenHandler (() => {
                    // Reached from "//" by alias, or by merging "/" or "÷" with itself.
                    return new Cell ("÷÷", true) {
                        IsArithmetic = true,
                        OperatorGroup = Group.DivideInPlace
                    };
                })
            },
            {
                "(",
                new TokenHandler (() => {
                    return new Cell ("(", true) {
                        IsOpenParen = true
                    };
                })
            },
            {
                ")",
                new TokenHandler (() => {
                    return new Cell (")", true) {
                        IsCloseParen = true
                    };
                })
            },
            {
                ",",
                new TokenHandler (() => {
                    // The comma is missing from KnownOperators but is in Delimiters and has both
                    // handlers.
                    return new Cell (",", true) {
                        IsComma = true
                    };
                })
            },
            {
                "[",
                new TokenHandler (() => {
                    // Brackets and braces raise IsOpener along with their own flag; their closers
                    // raise only their own close flag.
                    return new Cell ("[", true) {
                        IsOpener = true,
                        IsOpenBracket = true
                    };
                })
            },
            {
                "]",
                new TokenHandler (() => {
                    return new Cell ("]", true) {
                        IsCloseBracket = true
                    };
                })
            },
            {
                "{",
                new TokenHandler (() => {
                    return new Cell ("{", true) {
                        IsOpener = true,
                        IsOpenBrace = true
                    };
                })
            },
            {
                "}",
                new TokenHandler (() => {
                    return new Cell ("}", true) {
                        IsCloseBrace = true
                    };
                })
            }
        };

        /// <summary>
        /// Has the same keys and flags as TokenFactories, but each lambda writes onto the cell it
        /// is given and returns null instead of a new cell. Flags are only ever set to true and
        /// never cleared, so any flag the cell already has survives. Every entry except "ｔ" and "ｆ"
        /// also sets HasContent to true.
        /// </summary>
        internal static Dictionary<string, TokenHandler> TokenMutators = new Dictionary<string, TokenHandler> () {
            {
                ".",
                new TokenHandler ((t) => {
                    // The chained assignment sets HasContent and IsDot to true in one statement,
                    // as the entries below do for their own flags.
                    t.SetText (".");
                    t.HasContent = t.IsDot = true;
                    return null;
                })
            },
            {
                "=",
                new TokenHandler ((t) => {
                    t.SetText ("=");
                    t.HasContent = t.IsComparison = t.IsEquality = true;
                    // Unlike the boolean flags, ComparisonZone is overwritten. For example,
                    // running "<" on a cell earlier mutated to "=" leaves IsEquality set, but the
                    // zone becomes Less.
                    t.ComparisonZone = Pane.Equal;
                    return null;
                })
            },
            {
                "<",
                new TokenHandler ((t) => {
                    t.SetText ("<");
                    t.HasContent = t.IsComparison = true;
                    t.ComparisonZone = Pane.Less;
                    return null;
                })
            },
            {
                "<=",
                new TokenHandler ((t) => {
                    t.SetText ("<=");
                    t.HasContent = t.IsComparison = true;
                    t.ComparisonZone = Pane.LessOrEqual;
                    return null;
                })
            },
            {
                ">",
                new TokenHandler ((t) => {
                    t.SetText (">");
                    t.HasContent = t.IsComparison = true;
                    t.ComparisonZone = Pane.Greater;
                    return null;
                })
            },
            {
                ">=",
                new TokenHandler ((t) => {
                    t.SetText (">=");
                    t.HasContent = t.IsComparison = true;
                    t.ComparisonZone = Pane.GreaterOrEqual;
                    return null;
                })
            },
            {
                "»",
                new TokenHandler ((t) => {
                    t.SetText ("»");
                    t.HasContent = t.IsChevron = true;
                    return null;
                })
            },
            {
                "?",
                new TokenHandler ((t) => {
                    t.SetText ("?");
                    t.HasContent = t.IsQuestion = t.IsSeparator = true;
                    return null;
                })
            },
            {
                "⇋",
                new TokenHandler ((t) => {
                    t.SetText ("⇋");
                    t.HasContent = t.IsElseMarker = true;
                    return null;
                })
            },
            {
                "~",
                new TokenHandler ((t) => {
                    t.SetText ("~");
                    t.HasContent = t.IsTilde = t.IsSeparator = true;
                    return null;
                })
            },
            {
                "✖",
                new TokenHandler ((t) => {
                    t.SetText ("✖");
                    t.HasContent = t.IsStageMarker = t.IsBegin = true;
                    return null;
                })
            },
            {
                "⇧",
                new TokenHandler ((t) => {
                    t.SetText ("⇧");
                    t.HasContent = t.IsStageMarker = t.IsMiddle = true;
                    return null;
                })
            },
            {
                "✖✖",
                new TokenHandler ((t) => {
                    t.SetText ("✖✖");
                    t.HasContent = t.IsStageMarker = t.IsEnd = true;
                    return null;
                })
            },
            {
                "ｔ",
                new TokenHandler ((t) => {
                    t.SetText ("ｔ");
                    t.SetScalar (ScalarFactory.TrueScalar);
                    t.IsTrue = true;
                    return null;
                })
            },
            {
                "ｆ",
                new TokenHandler ((t) => {
                    t.SetText ("ｆ");
                    t.SetScalar (ScalarFactory.FalseScalar);
                    t.IsFalse = true;
                    return null;
                })
            },
            {
                "◄",
                new TokenHandler ((t) => {
                    t.SetText ("◄");
                    // Raises four flags at once, IsOpener among them, matching its factory.
                    t.HasContent = t.IsOpener = t.IsArrow = t.IsLeftArrow = true;
                    return null;
                })
            },
            {
                "►",
                new TokenHandler ((t) => {
                    t.SetText ("►");
                    t.HasContent = t.IsArrow = t.IsRightArrow = true;
                    return null;
                })
            },
            {
                "►►",
                new TokenHandler ((t) => {
                    t.SetText ("►►");
                    t.HasContent = t.IsArrow = t.IsDoubleRightArrow = true;
                    return null;
                })
            },
            {
                "+",
                new TokenHandler ((t) => {
                    t.SetText ("+");
                    t.HasContent = t.IsArithmetic = t.IsBinaryArithmetic = t.IsPlus = true;
                    // OperatorGroup replaces any group the cell held, while flags that are already
                    // raised stay set.
                    t.OperatorGroup = Group.Add;
                    return null;
                })
            },
            {
                "-",
                new TokenHandler ((t) => {
                    t.SetText ("-");
                    t.HasContent = t.IsArithmetic = t.IsBinaryArithmetic = t.IsMinus = true;
                    t.OperatorGroup = Group.Subtract;
                    return null;
                })
            },
            {
                "•",
                new TokenHandler ((t) => {
                    t.SetText ("•");
                    t.HasContent = t.IsArithmetic = t.IsBinaryArithmetic = t.IsMultiply = true;
                    t.OperatorGroup = Group.Multiply;
                    return null;
                })
            },
            {
                "÷",
                new TokenHandler ((t) => {
                    t.SetText ("÷");
                    t.HasContent = t.IsArithmetic = t.IsBinaryArithmetic = t.IsDivide = true;
                    t.OperatorGroup = Group.Divide;
                    return null;
                })
            },
            {
                "++",
                new TokenHandler ((t) => {
                    t.SetText ("++");
                    // Doubled operators raise only HasContent and IsArithmetic. So a cell mutated
                    // to "++" after "+" keeps the IsBinaryArithmetic and IsPlus it already had,
                    // with its group changed to AddInPlace.
                    t.HasContent = t.IsArithmetic = true;
                    t.OperatorGroup = Group.AddInPlace;
                    return null;
                })
            },
            {
                "--",
                new TokenHandler ((t) => {
                    t.SetText ("--");
                    t.HasContent = t.IsArithmetic = true;
                    t.OperatorGroup = Group.SubtractInPlace;
                    return null;
                })
            },
            {
                "••",
                new TokenHandler ((t) => {
                    t.SetText ("••");
                    t.HasContent = t.IsArithmetic = true;
                    t.OperatorGroup = Group.MultiplyInPlace;
                    return null;
                })
            },
            {
                "÷÷",
                new TokenHandler ((t) => {
                    t.SetText ("÷÷");
                    t.HasContent = t.IsArithmetic = true;
                    t.OperatorGroup = Group.DivideInPlace;
                    return null;
                })
            },
            {
                "(",
                new TokenHandler ((t) => {
                    t.SetText ("(");
                    // Raises no IsOpener, matching the "(" factory.
                    t.HasContent = t.IsOpenParen = true;
                    return null;
                })
            },
            {
                ")",
                new TokenHandler ((t) => {
                    t.SetText (")");
                    t.HasContent = t.IsCloseParen = true;
                    return null;
                })
            },
            {
                ",",
                new TokenHandler ((t) => {
                    t.SetText (",");
                    t.HasContent = t.IsComma = true;
                    return null;
                })
            },
            {
                "[",
                new TokenHandler ((t) => {
                    t.SetText ("[");
                    // Like "{" and "◄", the bracket raises IsOpener together with its own flag.
                    t.HasContent = t.IsOpener = t.IsOpenBracket = true;
                    return null;
                })
            },
            {
                "]",
                new TokenHandler ((t) => {
                    t.SetText ("]");
                    t.HasContent = t.IsCloseBracket = true;
                    return null;
                })
            },
            {
                "{",
                new TokenHandler ((t) => {
                    t.SetText ("{");
                    t.HasContent = t.IsOpener = t.IsOpenBrace = true;
                    return null;
                })
            },
            {
                "}",
                new TokenHandler ((t) => {
                    t.SetText ("}");
                    // Like the other closers, this raises only its own close flag besides
                    // HasContent.
                    t.HasContent = t.IsCloseBrace = true;
                    return null;
                })
            }
        };
    }
}
