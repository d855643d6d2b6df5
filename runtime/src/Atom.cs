using System.Collections.Generic;

namespace till.runtime
{
    /// <summary>A declared variable or parameter; its value is the runtime slot of its ordinal.</summary>
    internal class Atom : Expression
    {
        internal int Ordinal;
        internal bool IsNull;
        /// <summary>A plural name, so its value is a list.</summary>
        internal bool IsHidden;
        /// <summary>The kind is fixed by the typing pass.</summary>
        internal bool IsFixed;
        internal Bank Access;
        internal Channel Kind;

        /// <summary>Stands in for a missing argument.</summary>
        internal static Atom Null = new Atom(null) { IsNull = true };

        internal Atom(string name) : base(name) { }

        internal override Item ResolveSelf() => Interpreter.ReadVariable(this);
    }

    /// <summary>
    /// A function: its definition, with the body in Slot, or one call of it, with the values bound
    /// to its parameters.
    /// </summary>
    internal class Scope : InvocableNode
    {
        internal Dictionary<Atom, Expression> Bindings = new Dictionary<Atom, Expression>();

        internal Scope(string name)
        {
            Name = name;
            Slot = new Sequence(Threshold.Eighty);
        }

        internal override Item ResolveSelf() => Interpreter.EvaluateFunctionCall(this);
    }

    /// <summary>A named field of a frame and the item bound to it.</summary>
    internal class SymbolSlot
    {
        internal string Name;
        internal int Id;
        internal Item Record;
    }
}
