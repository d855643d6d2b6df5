/*
 * Base for runtime values: it carries an optional name and owning Sequence, renders the name as
 * truncated text, and resolves to itself when it is an Item, otherwise to Item.Default.
 */
namespace till.runtime
{
    internal class Expression
    {
        internal static Expression Empty;
        internal Sequence Owner;
        internal string Name = null;

        internal Expression() { }

        internal Expression(string name) => this.Name = name;

        internal Expression(Sequence owner) => this.Owner = owner;

        internal virtual string ToText() => ValueFormatter.Truncate((Name ?? "").ToString());

        internal virtual void SetOwner(Sequence owner) => this.Owner = owner;

        internal virtual Item ResolveSelf() => (this as Item) ?? Item.Default;
    }
}
