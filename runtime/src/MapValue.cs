/*
 * Holds a string-keyed dictionary of child Items plus a Label, the Item kind that ValueFormatter
 * renders as a map.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace till.runtime
{
    /// <summary>
    ///     The native dictionary type.
    /// </summary>
    class MapValue : Item
    {
        internal string Label;

        internal MapValue() : base() { }
        internal MapValue(string name) : base(name) { }

        internal Dictionary<string, Item> Members = new Dictionary<string, Item>();
    }
}
