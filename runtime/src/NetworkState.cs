namespace till.runtime
{
  using System.Collections.Generic;
  using System.Collections.Concurrent;
  using System.Threading;
  using Newtonsoft.Json.Linq;
  using Newtonsoft.Json;
  using System.Windows.Forms;
  

internal class NetworkState
  {
  internal static ConcurrentDictionary<byte, object> values;
  internal static bool NetActive;

  internal static void Initialize()
    {
    values = new ConcurrentDictionary<byte, object>();

    values.TryAdd(0, false);
    values.TryAdd(30, false);
    values.TryAdd(31, false);
    }

  internal static void Reset()
    {
    DebugFlags.TraceEnabled = ConsolePanel.ExecutionRequested = NetActive = false;
    ClearFlag(0);
    ClearFlag(30);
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
  internal static void MarkNetFlag(byte key)
    {
    NetActive = true;
    SetFlag(key);
    }
  internal static void MarkSecondFlag(byte key)
    {
    ConsolePanel.ExecutionRequested = true;
    SetFlag(key);
    }
  internal static void MarkFirstFlag(byte key)
    {
    DebugFlags.TraceEnabled = true;
    SetFlag(key);
    }

  internal static void MarkNetAndSecond(byte key)
    {
    NetActive = ConsolePanel.ExecutionRequested = true;
    SetFlag(key);
    }

  internal static void MarkNetAndFirst(byte key)
    {
    NetActive = DebugFlags.TraceEnabled = true;
    SetFlag(key);
    }

  internal static void MarkFirstAndSecond(byte key)
    {
    ConsolePanel.ExecutionRequested = DebugFlags.TraceEnabled = true;
    SetFlag(key);
    }

  internal static void MarkAll(byte key)
    {
    DebugFlags.TraceEnabled = true;
    ConsolePanel.ExecutionRequested = true;
    NetActive = true;

    SetFlag(key);
    }

  internal static void ClearFlag(byte key) { values[key] = false; }
  internal static void SetString(byte key, string value) { values[key] = value; }
  internal static void SetNumber(byte key, double value) { values[key] = value; }
  internal static void ClearString(byte key) { values[key] = ""; }

  internal static void WaitWhileSet(byte key) { while (GetFlag(key)) Thread.Sleep(4); }
  }
}
