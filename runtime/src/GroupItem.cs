/*
 * Defines an item holding an ordered list of child items, which starts empty under either
 * constructor.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace till.runtime;

#pragma warning disable IDE1006

internal class GroupItem : Item {
  internal List<Item> Children = [];

  internal GroupItem() { }

  internal GroupItem(string name) : base(name) {
  }

}

#pragma warning restore IDE1006
