/*
 * Adds and merges map entries. A key that already exists is updated in place when old and new
 * values are the same kind, so objects that hold the old value see the change.
 */
using System.Collections.Generic;

namespace till.runtime
{
    internal class MapMerger
    {
        internal static MapValue EmptyMap => new MapValue();

        /// <summary>
        /// Any exception from Add, such as a duplicate key, becomes a record key error naming the
        /// map and key.
        /// </summary>
        internal static void AddEntry(MapValue map, string key, Item value)
        {
            try
            {
                (map.Members).Add(key, value);
            }
            catch
            {
                throw ScriptException.CreateRecordKeyError(map, key);
            }
        }

        /// <summary>
        /// An existing key with a value of the same kind is updated in place: scalars by copying
        /// the value, lists by replacing children with clones, maps by a recursive merge. Values of
        /// different kinds leave the old entry as it is. The clone flag affects only new keys,
        /// because the nested calls use their default of true.
        /// </summary>
        internal static void MergeEntries(MapValue map, Dictionary<string, Item> members, bool clone = true)
        {
            foreach (KeyValuePair<string, Item> entry in members)
            {
                Item value = clone ? ItemCloner.CloneItem(entry.Value) : entry.Value;

                if ((map.Members).ContainsKey((entry.Key)))
                {
                    if (entry.Value is Scalar newScalar
                                && ((map.Members)[(entry.Key)] is Scalar oldScalar))
                        ScalarFactory.CopyScalarValue(oldScalar, newScalar);

                    else if (entry.Value is GroupItem newList
                                && ((map.Members)[(entry.Key)] is GroupItem oldList))
                        ListFactory.ReplaceItems(oldList, newList.Children);
                    else if (entry.Value is MapValue newMap
                                && ((map.Members)[(entry.Key)] is MapValue oldMap))
                        MapMerger.MergeEntries(oldMap, newMap.Members);
                }
                else
                    (map.Members).Add(entry.Key, value);
            }
        }
    }
}
