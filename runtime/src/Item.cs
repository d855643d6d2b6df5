/*
 * Defines the base item with size and state flags, a shared default instance, and self-resolution
 * handed to the interpreter.
 */
using System.Diagnostics.CodeAnalysis;

namespace till.runtime;

#pragma warning disable IDE1006

internal class Item : Expression {
  internal int Width;
  internal int Height;
  internal bool IsDefault;
  internal bool IsVisible;
  internal bool IsLocked;

  internal Item() { }

  internal Item(string name) : base(name) {
  }

  //* Polymorphism to avoid excessive subtype checking.//*/
  internal override Item ResolveSelf()  => Interpreter.ResolveReference(this);

  /// <summary>
  /// A single shared instance: only IsDefault is set, the other flags stay false and both sizes
  /// stay zero.
  /// </summary>
  internal static Item Default = new Item
  {
    IsDefault = true
  };
}

#pragma warning restore IDE1006
