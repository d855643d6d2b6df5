/*
 * A named entry with a body clause, parameters, visibility, a type defaulting to Item.Default, and
 * nested child Symbols that form a tree.
 */
namespace till.runtime
{
    internal class Symbol
    {
        internal Clause Body;
        internal bool IsPublic;
        internal string Name = null;
        internal System.Collections.Generic.List<Atom> Parameters = new System.Collections.Generic.List<Atom>();
        internal System.Collections.Generic.List<Symbol> Children = new System.Collections.Generic.List<Symbol>();
        internal Item Type = Item.Default;
    }
}
