/*
 * Wraps either a cell-building or a cell-changing delegate in TokenHandler. Once the static tables
 * exist, it registers operators as delimiters and compound symbols and points each alias at its
 * glyph's handlers.
 */
using System;
using System.Collections.Generic;

namespace till.runtime {
    internal class TokenHandler {

        /* Constructors. */

        internal TokenHandler (Func<Cell> factory) => Factory = factory;

        /// <summary>
        /// Only the delegate given here is set and the other stays null, so calling Create on this
        /// handler, or Transform on a factory handler, throws.
        /// </summary>
        internal TokenHandler (Func<Cell, object> transformer) => Transformer = transformer;

        /* Methods. */

        internal Cell Create () => Factory.Invoke ();

        internal object Transform (Cell cell) => Transformer.Invoke (cell);

        /* Protected. */

        protected Func<Cell> Factory;

        protected Func<Cell, object> Transformer;
    }

    internal partial class OperatorTable {

        /// <summary>
        /// Must run once: a second call appends duplicates to the lists, then throws on the first
        /// Add.
        /// </summary>
        internal static void InitializeTables () {

            /* Register the operators as delimiters and compound symbols, then let every alias share its symbol's handlers. */
            Delimiters.AddRange (BinaryOperators);
            Delimiters.AddRange (SingleComparisons);
            CompoundSymbols.AddRange (DoubledOperators);
            CompoundSymbols.AddRange (CompoundComparisons);
            foreach (var alias in SymbolAliases.Keys) {
                TokenFactories.Add (alias, TokenFactories [SymbolAliases [alias]]);
                TokenMutators.Add (alias, TokenMutators [SymbolAliases [alias]]);
            }
        }

        internal static string ResolveAlias (string text)
        {
            if (SymbolAliases.ContainsKey (text)) {              
                return SymbolAliases [text];
            }
            return text;
        }
    }
}
