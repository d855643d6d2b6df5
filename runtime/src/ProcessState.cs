namespace till.runtime
{
  using System.Collections.Generic;
  using System.Collections.Concurrent;
  using System.Threading;
  using Newtonsoft.Json.Linq;
  using Newtonsoft.Json;
  using System.Windows.Forms;
  

internal class ProcessState
  {
  internal static ConcurrentDictionary<byte, object> values;
  internal static bool ProcessActive;

  internal static void Initialize()
    {
    values = new ConcurrentDictionary<byte, object>();

    values.TryAdd(0, false);
    values.TryAdd(1, "");
    values.TryAdd(10, false);
    values.TryAdd(11, "");
    values.TryAdd(12, false);
    values.TryAdd(20, false);
    values.TryAdd(21, "");
    values.TryAdd(22, false);
    }

  internal static void Reset()
    {
    DebugFlags.LogEnabled = ConsolePanel.InputRequested = ProcessActive = false;
    ClearFlag(0);
    ClearFlag(1);
    ClearFlag(10);
    ClearFlag(12);
    ClearFlag(20);
    ClearFlag(22);
    }

  internal static bool GetFlag(byte key)
    {
    object value;
    return values.TryGetValue(key, out value) && (bool)value;
    }
  internal static string GetString(byte key)
    {
    object value;
    return (!values.TryGetValue(key, out value)) ? "" : (string)value;
    }
  internal static double GetNumber(byte key)
    {
    object value;
    return (!values.TryGetValue(key, out value)) ? 0d : (double)value;
    }

  internal static void SetFlag(byte key) { values[key] = true; }
  internal static void MarkProcessFlag(byte key)
    {
    ProcessActive = true;
    SetFlag(key);
    }
  internal static void MarkSecondFlag(byte key)
    {
    ConsolePanel.InputRequested = true;
    SetFlag(key);
    }
  internal static void MarkFirstFlag(byte key)
    {
    DebugFlags.LogEnabled = true;
    SetFlag(key);
    }
  internal static void MarkProcessAndSecond(byte key)
    {
    ProcessActive = ConsolePanel.InputRequested = true;
    SetFlag(key);
    }
  internal static void MarkProcessAndFirst(byte key)
    {
    ProcessActive = DebugFlags.LogEnabled = true;
    SetFlag(key);
    }
  internal static void MarkFirstAndSecond(byte key)
    {
    ConsolePanel.InputRequested = DebugFlags.LogEnabled = true;
    SetFlag(key);
    }

  internal static void MarkAll(byte key)
    {
    DebugFlags.LogEnabled = ConsolePanel.InputRequested = ProcessActive = true;
    SetFlag(key);
    }

  internal static void ClearFlag(byte key) { values[key] = false; }
  internal static void SetString(byte key, string value) { values[key] = value; }
  internal static void SetNumber(byte key, double value) { values[key] = value; }
  internal static void ClearString(byte key) { values[key] = ""; }

  internal static void WaitWhileSet(byte key) { while (GetFlag(key)) Thread.Sleep(4); }
  }
}
