/*
 * Declares enumerations with explicit integer values; none is marked Flags, so each value stands
 * alone rather than combining as bits.
 */
namespace till.runtime;

/// <summary>
/// None is zero, so a default Phase reads as None.
/// </summary>
internal enum Phase {
  None = 0,
  String = 1,
  Int = 2,
  BigInt = 3,
  Double = 4,
  Bool = 5,
}

internal enum Toggle {
  Off = 0,
  On = 1,
}

/// <summary>
/// Numeric order does not follow size: ExtraLarge is 1 and Medium is 2, so compare members by
/// identity, not by value.
/// </summary>
public enum Size2 {
  Large = 0,
  ExtraLarge = 1,
  Medium = 2,
  ExtraMedium = 3,
  Small = 4,
  ExtraSmall = 5,
  Tiny = 6,
  Micro = 7,
  Nano = 8,
  Pico = 9,
  Femto = 10,
  Atto = 11,
}

public enum Alignment {
  None = 0,
  Left = 1,
  Center = 2,
  Right = 3,
}

internal enum Code {
  None = 0,
  Assignment = 1,
  CalculationNode = 2,
  VariableReference = 3,
  ListReference = 4,
  RecordReference = 5,
  UnaryExpression = 6,
  Scope = 7,
  FunctionCall = 8,
  SequenceNode = 9,
  CallNode = 10,
  AssignStatement = 11,
  IfStatement = 12,
  FunctionDeclaration = 13,
  BlockStatement = 14,
  SlotReference = 15,
  IndirectReference = 16,
  VariableAssignment = 17,
  Declaration = 18,
  ListAddNode = 19,
  RecordFieldNode = 20,
  BlockNode = 21,
  ListNode = 22,
  ExpressionNode = 23,
  OperatorNode = 24,
  BranchNode = 25,
  ValueNode = 26,
  Scalar = 27,
  GroupItem = 28,
  MapValue = 29,
  Item = 30,
}

internal enum Tier {
  Level0 = 0,
  Level1 = 1,
  Level2 = 2,
  Level3 = 3,
  Level4 = 4,
  Level5 = 5,
  Level6 = 6,
  Level7 = 7,
  Level8 = 8,
}

/// <summary>
/// Values are sparse, so casting an integer such as 11 gives an unnamed Threshold.
/// </summary>
internal enum Threshold {
  Zero = 0,
  Ten = 10,
  Seventeen = 17,
  Eighteen = 18,
  Nineteen = 19,
  Twenty = 20,
  Fifty = 50,
  FiftyOne = 51,
  FiftyTwo = 52,
  FiftyThree = 53,
  FiftyFour = 54,
  Eighty = 80,
  Hundred = 100,
}

internal enum Stage {
  None = 0,
  Begin = 1,
  Middle = 2,
  End = 3,
}

internal enum Channel {
  Primary = 0,
  Secondary = 1,
  Tertiary = 2,
}

internal enum Bank {
  First = 0,
  Second = 1,
  Third = 2,
  Fourth = 3,
}

/// <summary>
/// Each in-place member is four above its plain form, for example Add 1 and AddInPlace 5, or Divide
/// 4 and DivideInPlace 8.
/// </summary>
internal enum Group {
  None = 0,
  Add = 1,
  Subtract = 2,
  Multiply = 3,
  Divide = 4,
  AddInPlace = 5,
  SubtractInPlace = 6,
  MultiplyInPlace = 7,
  DivideInPlace = 8,
}

internal enum Pane {
  ALSO = 0,
  Greater = 1,
  GreaterOrEqual = 2,
  Equal = 3,
  LessOrEqual = 4,
  Less = 5,
}
