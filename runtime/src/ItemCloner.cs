/*
 * Makes deep copies of cells, scalars, lists and maps, and refills lists and maps in place. List
 * and map copies recurse by child type. Children that are not a Scalar, GroupItem or MapValue are
 * left out. CopyListInto first swaps each locked child for the runtime value at its Width.
 * FillMapFromPairs rebuilds a map from slots by copying values into scalars that are already
 * registered in SymbolTable.ItemsById.
 */
using System.Collections.Generic;

namespace till.runtime
{
    internal class ItemCloner
    {
        /// <summary>
        /// A shallow copy of a few fields: Content and Reference are shared, not cloned. IsMap,
        /// IsTagged, IsIndexed and the token flags are left at their defaults, and HasContent is
        /// always true.
        /// </summary>
        internal static Cell CloneCell(Cell t) => new Cell(true)
        {
            Text = t.Text,
            Reference = t.Reference,
            Content = t.Content,
            IsScalar = t.IsScalar,
            IsList = t.IsList,
            IsReference = t.IsReference
        };

        /// <summary>
        /// An Item of any other type becomes a fresh Item that keeps only its name.
        /// </summary>
        internal static Item CloneItem(Item item)
        {
            switch (item)
            {
                case Scalar scalar:
                    return ItemCloner.CloneScalar(scalar);

                case GroupItem list:
                    return ItemCloner.CloneList(list);

                case MapValue map:
                    return ItemCloner.CloneMap(map);

                default:
                    return new Item(item.Name);
            }
        }

        /// <summary>
        /// All five value fields are copied whatever ScalarType is, so stale values travel along.
        /// Width and Height reset to 0.
        /// </summary>
        internal static Item CloneScalar(Scalar scalar) => new Scalar
        {
            IsVisible = scalar.IsVisible,
            Width = 0,
            Height = 0,
            Name = scalar.Name,
            ScalarType = scalar.ScalarType,
            IsSmallInt = scalar.IsSmallInt,
            StringValue = scalar.StringValue,
            IntValue = scalar.IntValue,
            BigIntValue = scalar.BigIntValue,
            DoubleValue = scalar.DoubleValue,
            BoolValue = scalar.BoolValue
        };

        /// <summary>
        /// The copy is unnamed. A child of another Item type is skipped, so the copy can have fewer
        /// children than the source.
        /// </summary>
        internal static Item CloneList(GroupItem list)
        {
            GroupItem copy = new GroupItem();
            (list.Children).ForEach(delegate (Item child)
            {
                Item clone = (Item)null;
                switch (child)
                {
                    case Scalar scalar:
                        clone = ItemCloner.CloneScalar(scalar);
                        break;

                    case GroupItem childList:
                        clone = ItemCloner.CloneList(childList);
                        break;

                    case MapValue map:
                        clone = ItemCloner.CloneMap(map);
                        break;
                }

                if (clone == null)
                    return;

                (copy.Children).Add(clone);
            });
            return copy;
        }

        /// <summary>
        /// Takes a snapshot before Clear, so items can be target.Children itself. Without the
        /// snapshot, clearing would empty the source before the copy.
        /// </summary>
        internal static void CopyListInto(GroupItem target, List<Item> items)
        {
            List<Item> copyList = new List<Item>();
            (items).ForEach(o => copyList.Add(o));
            (target.Children).Clear();
            copyList.ForEach(delegate (Item child)
            {
                // A locked child stands for the runtime value stored at the index held in its
                // Width.
                if (child.IsLocked)
                    child = SymbolTable.RuntimeValues[child.Width];

                Item clone = (Item)null;
                switch (child)
                {
                    case Scalar scalar:
                        clone = ItemCloner.CloneScalar(scalar);
                        break;

                    case GroupItem childList:
                        clone = ItemCloner.CloneList(childList);
                        break;

                    case MapValue map:
                        clone = ItemCloner.CloneMap(map);
                        break;
                }

                if (clone == null)
                    return;

                (target.Children).Add(clone);
            });
        }

        /// <summary>
        /// The copy is unnamed and keeps the keys. Entries whose values are not a scalar, list or
        /// map are dropped.
        /// </summary>
        internal static Item CloneMap(MapValue map)
        {
            MapValue copy = new MapValue();
            foreach (KeyValuePair<string, Item> entry in (map.Members))
            {
                Item clone = null;
                switch (entry.Value)
                {
                    case Scalar scalar:
                        clone = ItemCloner.CloneScalar(scalar);
                        break;

                    case GroupItem list:
                        clone = ItemCloner.CloneList(list);
                        break;

                    case MapValue childMap:
                        clone = ItemCloner.CloneMap(childMap);
                        break;
                }

                if (clone != null)
                    (copy.Members).Add(entry.Key, clone);
            }

            return copy;
        }

        /// <summary>
        /// For each slot, the record resolves to a scalar whose value is copied into the registered
        /// scalar at ItemsById[Id]. That same object becomes the map entry, so later changes to it
        /// show in the map. Slots where either side is not a Scalar are skipped. A repeated slot
        /// Name makes Dictionary.Add throw.
        /// </summary>
        internal static void FillMapFromPairs(MapValue map, List<SymbolSlot> slots)
        {
            map.Members.Clear();
            slots.ForEach(i =>
            {
                Scalar source = i.Record.ResolveSelf() as Scalar;
                Scalar target = SymbolTable.ItemsById[i.Id] as Scalar;

                if (source == null || target == null)
                    return;

                ScalarFactory.CopyScalarValue(target, source);
                map.Members.Add(i.Name, target);
            });
        }
    }
}
