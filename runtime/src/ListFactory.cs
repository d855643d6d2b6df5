/*
 * Builds GroupItem lists from strings, ints or existing items, and checks or replaces their
 * children. String and int inputs become new scalars, while NewListFromItems and ReplaceItems with
 * clone false reuse the given objects.
 */
using System.Collections.Generic;

namespace till.runtime
{
    internal class ListFactory
    {
        internal static GroupItem NewNamedListFromStrings(string name, List<string> items)
        {
            GroupItem list = new GroupItem(name);
            // The count test only skips ForEach, so an empty input gives an empty list that keeps
            // its name.
            if (items.Count > 0)
                items.ForEach(o => list.Children.Add(ScalarFactory.StringScalar(o)));

            return list;
        }

        internal static GroupItem NewListFromStrings(List<string> items)
        {
            GroupItem list = new GroupItem();
            if (items.Count > 0)
                items.ForEach(o => list.Children.Add(ScalarFactory.StringScalar(o)));

            return list;
        }

        internal static GroupItem NewNamedListFromInts(string name, List<int> items)
        {
            GroupItem list = new GroupItem(name);

            if (items.Count > 0)
                items.ForEach(o => list.Children.Add(ScalarFactory.IntScalar(o)));

            return list;
        }

        /// <summary>
        /// The items are added as they are, not cloned, so the new list shares them with the
        /// caller.
        /// </summary>
        internal static GroupItem NewListFromItems(List<Item> items)
        {
            GroupItem list = new GroupItem();
            (list.Children).AddRange(items);
            return list;
        }

        /// <summary>
        /// A property, so each read makes a new empty list.
        /// </summary>
        internal static GroupItem EmptyList => new GroupItem();

        internal static int CountItems(GroupItem list) => (list.Children).Count;

        internal static bool IsValidIndex(GroupItem list, int index) => index >= 0 && index < CountItems(list);

        /// <summary>
        /// Returns false with num at -1 for null or non-Int scalars. An Int out of range throws
        /// instead. For a list of 3, the value 2 gives true and the value 3 throws an index error.
        /// </summary>
        internal static bool TryGetIndex(GroupItem m, Scalar value, out int num)
        {
            bool isIndex = true;
            num = -1;

            if (value != null && ScalarFactory.IsIntScalar(value))
                num = ScalarFactory.ScalarToInt(value);
            else
                isIndex = false;

            if (isIndex && (num < 0 || num >= m.Children.Count))
                throw ScriptException.CreateIndexError(m, num);

            return isIndex;
        }

        /// <summary>
        /// Copies into a snapshot before Clear, so items may be list.Children itself. Clones are
        /// made by default.
        /// </summary>
        internal static void ReplaceItems(GroupItem list, List<Item> items, bool clone = true)
        {
            List<Item> copyList = new List<Item>();
            (items).ForEach(o => copyList.Add(clone ? ItemCloner.CloneItem(o) : o));
            (list.Children).Clear();
            copyList.ForEach(o => (list.Children).Add(o));
        }
    }
}
