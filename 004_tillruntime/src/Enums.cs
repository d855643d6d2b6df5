namespace till.runtime;

/// <summary>
/// Values are explicit so casting to int stays stable if members are reordered.
/// </summary>
internal enum Phase {
  Idle = 0,
  Starting = 1,
  Running = 2,
  Pausing = 3,
  Stopping = 4,
  Finished = 5,
}

internal enum Toggle {
  Off = 0,
  On = 1,
}

/// <summary>
/// Members are numbered by declaration, not by size, so comparing values does not order sizes.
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
  Option0 = 0,
  Option1 = 1,
  Option2 = 2,
  Option3 = 3,
  Option4 = 4,
  Option5 = 5,
  Option6 = 6,
  Option7 = 7,
  Option8 = 8,
  Option9 = 9,
  Option10 = 10,
  Option11 = 11,
  Option12 = 12,
  Option13 = 13,
  Option14 = 14,
  Option15 = 15,
  Option16 = 16,
  Option17 = 17,
  Option18 = 18,
  Option19 = 19,
  Option20 = 20,
  Option21 = 21,
  Option22 = 22,
  Option23 = 23,
  Option24 = 24,
  Option25 = 25,
  Option26 = 26,
  Option27 = 27,
  Option28 = 28,
  Option29 = 29,
  Option30 = 30,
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
/// Members carry their literal numbers, so casts to and from int keep those values; unnamed values
/// still cast.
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

internal enum Group {
  Slot0 = 0,
  Slot1 = 1,
  Slot2 = 2,
  Slot3 = 3,
  Slot4 = 4,
  Slot5 = 5,
  Slot6 = 6,
  Slot7 = 7,
  Slot8 = 8,
}

internal enum Pane {
  Zone0 = 0,
  Zone1 = 1,
  Zone2 = 2,
  Zone3 = 3,
  Zone4 = 4,
  Zone5 = 5,
}
