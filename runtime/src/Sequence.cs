using System;
using System.Collections.Generic;

namespace till.runtime
{
    /// <summary>
    /// A statement block. It runs its items in order and stops early on the jump flags that
    /// ScopeWalker sets (KeepLast: break or return; IsPending: the rest of this pass is skipped) or
    /// when an exit is requested. The value of the last statement run is the block's value.
    /// </summary>
    internal class Sequence : Expression
    {
        internal Threshold Mode;
        internal bool KeepLast;
        internal bool IsPending;
        /// <summary>For a function body: the call now running, whose bindings @fv shows.</summary>
        internal Scope Lookup;
        internal List<Expression> Items = new List<Expression>();

        internal Sequence(Threshold mode) => Mode = mode;

        internal override Item ResolveSelf()
        {
            Item result = null;
            KeepLast = IsPending = false;
            foreach (Expression item in Items)
            {
                if (ScriptHost.ExitRequested) break;
                Expression.Empty = item;
                result = item.ResolveSelf();
                if (KeepLast || IsPending) break;
            }
            IsPending = false;
            return result;
        }
    }

    /// <summary>
    /// The program root: the top-level statements, the functions by name and the entry function.
    /// A run-time error ends the run and is logged to the error text and file.
    /// </summary>
    internal class GuardedSequence : Sequence
    {
        internal Dictionary<string, Scope> Scopes = new Dictionary<string, Scope>();
        /// <summary>The first function, when it takes no parameters; it runs after the top level.</summary>
        internal Scope MainScope;

        internal GuardedSequence() : base(Threshold.Hundred) { }

        internal override Item ResolveSelf()
        {
            try
            {
                Item result = base.ResolveSelf();
                if (MainScope != null && !KeepLast && !ScriptHost.ExitRequested)
                    result = MainScope.Slot.ResolveSelf();
                return result;
            }
            catch (Exception exception)
            {
                Logger.AppendException(exception);
                Logger.SaveErrorLog();
                return Item.Default;
            }
        }
    }
}
