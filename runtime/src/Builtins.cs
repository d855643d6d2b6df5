/*
 * Implements the script runtime's built-in constants and functions. LoadConstants fills the
 * Constants table once from ConstantNames through CreateConstant, so those values are snapshots
 * taken at load time. CallBuiltin dispatches a call by its script name to a helper that reads
 * positional arguments, checks their item kinds and returns a new item, null, or Item.Default for
 * statement-like builtins. The tables BuiltinNames, BuiltinArities and BuiltinDefaults at the end
 * use the same names as the dispatch switch. The filesystem helpers share one convention: a path
 * ending in a separator is treated as a directory, any other path as a file. The debug, input,
 * clear and pause builtins coordinate through ProcessState and NetworkState flags and wait on them
 * before returning.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Windows.Forms;

namespace till.runtime
{
  internal class Builtins
  {
    internal static void LoadConstants()
    {
      Constants.Clear();
      foreach (string name in ConstantNames)
      {
        Item value = CreateConstant(name);
        value.Name = name;
        Constants.Add(name, value);
      }
    }

    /// <summary>
    /// Builds a fresh item for a known constant name and returns null for any other name. Values
    /// are read from the environment when this runs. As a result, screensize holds the primary
    /// screen's working area, which excludes taskbars, as it was when LoadConstants ran rather than
    /// a live value.
    /// </summary>
    internal static Item CreateConstant(string name)
    {
      switch (name)
      {
        case "appname": return ScalarFactory.StringScalar(ScriptHost.ScriptName);
        case "carriagereturn": return ScalarFactory.StringScalar("\r");
        case "io.currentdir": return ScalarFactory.StringScalar(AppSettings.CurrentFile);
        case "linefeed": return ScalarFactory.StringScalar("\n");
        case "math.e": return ScalarFactory.DoubleScalar(Math.E);
        case "math.pi": return ScalarFactory.DoubleScalar(Math.PI);
        case "newline": return ScalarFactory.StringScalar("\r\n");
        case "screensize":
          Rectangle area = Screen.PrimaryScreen.WorkingArea;
          return new MapValue{Members =
          {
            { "width", ScalarFactory.IntScalar(area.Width) },
            { "height", ScalarFactory.IntScalar(area.Height) }
          }};
        case "tab": return ScalarFactory.StringScalar("\t");
        case "tillversion": return ScalarFactory.StringScalar(AppTools.GetVersion(3));
      }

      return null;
    }

    /// <summary>
    /// Dispatches by script name. Each case reads args by position without checking Count, so the
    /// list must hold at least as many entries as that case reads: four for string.contains, three
    /// for string.section. Absent arguments are expected as empty items or null, which the helpers
    /// test with IsEmptyItem or type patterns. Action cases break out and return Item.Default.
    /// Value cases return their helper's result, where null means the arguments were unusable. An
    /// unknown name also ends with Item.Default.
    /// </summary>
    internal static Item CallBuiltin(string name, List<Item> args)
    {
      // Item.Default is the result of every case that ends in break, unless that case overwrote
      // result first, as out, print and number.of do.
      Item result = Item.Default;

      switch (name)
      {
        // @ sends the Describe text to the debug log, while print goes through LogMessage and only
        // when the console is enabled.
        case "@": Logger.LogDebug(ValueFormatter.Describe(args[0])); break;
        case "@author": ScriptHost.ScriptSuffix = ValueFormatter.Describe(args[0]); break;
        // Breakpoints, clear and input do nothing when the console is disabled. In that case input
        // returns Item.Default instead of reading.
        case "@b": if (ScriptHost.ConsoleEnabled) { Breakpoint(args[0]); } break;
        case "@e": PrintAndExit(args[0]); break;
        case "@exit": ExitScript(); break;
        case "@f": PrintFrame(); break;
        case "@fv": PrintFrameVariables(); break;
        case "@k": PrintLabeled(args[0], args[1]); break;
        case "@logdir": SetLogDir(args[0]); break;
        case "@logname": SetLogFileName(args[0]); break;
        case "@time": PrintTime(args[0]); break;
        case "@title": ScriptHost.ScriptPrefix = ValueFormatter.Describe(args[0]); break;
        case "beep": Beep(args[0], args[1]); break;
        // A value that cannot be converted gives null rather than a false scalar, which keeps a
        // failed conversion distinct from false.
        case "bool.of": bool flag; return ItemChecks.TryItemToBool(args[0], out flag) ? ScalarFactory.BoolScalar(flag) : null;
        case "char.at": return CharAt(args);
        case "clear": if (ScriptHost.ConsoleEnabled) { ClearConsole(); } break;
        case "exit": ExitWithCode(args[0]); break;
        case "in": return GetInput(args[0]);
        case "input": if (ScriptHost.ConsoleEnabled) return ReadInput(args[0]); break;
        case "io.append": return AppendFile(args);
        case "io.copy": return CopyPath(args);
        case "io.delete": return DeletePath(args[0]);
        case "io.directories": return ListDirectories(args[0]);
        case "io.exists": return PathExists(args[0]);
        case "io.ext": return GetExtension(args[0]);
        case "io.filename": return GetFileName(args[0]);
        case "io.files": return ListFiles(args[0]);
        case "io.info": return GetInfo(args[0]);
        case "io.read": return ReadFile(args[0]);
        case "io.write": return WritePath(args);
        case "keyof": return ScalarFactory.StringScalar(args[0].Name ?? "");
        case "len": return GetLength(args[0]);
        case "list.in": return ListContains(args);
        case "math.abs": return Abs(args[0]);
        case "math.arccos": return Arccos(args[0]);
        case "math.arcsin": return Arcsin(args[0]);
        case "math.arctan": return Arctan(args[0]);
        case "math.ceil": return Ceil(args[0]);
        case "math.cos": return Cos(args[0]);
        case "math.floor": return Floor(args[0]);
        case "math.ln": return Ln(args[0]);
        case "math.log": return Log(args);
        case "math.max": return Max(args);
        case "math.min": return Min(args);
        case "math.mod": return Mod(args);
        case "math.power": return Power(args);
        case "math.sin": return Sin(args[0]);
        case "math.sqrt": return Sqrt(args[0]);
        case "math.tan": return Tan(args[0]);
        case "not": return Not(args[0]);
        case "now": return Now();
        case "null": return ScalarFactory.BoolScalar(ItemChecks.IsEmptyItem(args[0]));
        // Only scalars are converted. A list or map leaves result as Item.Default.
        case "number.of": if (args[0] is Scalar number) { result = ScalarFactory.ScalarToNumber(number); } break;
        // out writes to standard output whatever the console setting is, and passes its argument
        // through as the result.
        case "out": result = args[0]; WriteOut(args[0]); break;
        // pause is honoured only when ScriptHost.NetworkEnabled is set. Otherwise the call returns
        // at once with Item.Default.
        case "pause": if (ScriptHost.NetworkEnabled) { Pause(args[0]); } break;
        // print returns its argument even when the console is disabled and nothing is logged.
        case "print": result = args[0]; if (ScriptHost.ConsoleEnabled) { Logger.LogMessage(args.Count > 0 ? ValueFormatter.Describe(result) : ""); } break;
        // Draws from the shared AppSettings.RandomSource, giving a double in [0, 1) as
        // Random.NextDouble does.
        case "random": return ScalarFactory.DoubleScalar(AppSettings.RandomSource.NextDouble());
        case "storage.clear": ItemStorage.Reset(); break;
        case "storage.exists": return ScalarFactory.BoolScalar(ItemStorage.HasItem(ItemChecks.ItemToText(args[0])));
        case "storage.get": return StorageGet(args[0]);
        case "storage.save": ItemStorage.Save(); break;
        case "storage.set": return StorageSet(args);
        case "storage.unset": ItemStorage.Remove(ItemChecks.ItemToText(args[0])); break;
        case "string.bytes": return Bytes(args[0]);
        case "string.chars": return Chars(args[0]);
        case "string.contains": return Contains(args);
        case "string.end": return EndsWith(args);
        case "string.index": return IndexOf(args);
        case "string.insert": return Insert(args);
        case "string.lines": return Lines(args[0]);
        case "string.lower": return ToLower(args[0]);
        case "string.replace": return Replace(args);
        case "string.section": return Section(args);
        case "string.split": return Split(args);
        case "string.start": return StartsWith(args);
        case "string.trim": return Trim(args[0]);
        case "string.upper": return ToUpper(args[0]);
        case "string.words": return Words(args[0]);
        case "unicode": return Unicode(args[0]);
      }

      return result;
    }

    /// <summary>
    /// A non-scalar argument is ignored silently, leaving the current log directory unchanged.
    /// </summary>
    private static void SetLogDir(Item arg)
    {
      if (!(arg is Scalar value)) return;
      Logger.SetLogDirectory(ScalarFactory.ScalarToText(value));
    }

    /// <summary>
    /// Uses the same guard as SetLogDir: only a scalar's text is passed on as the log file name.
    /// </summary>
    private static void SetLogFileName(Item arg)
    {
      if (!(arg is Scalar value)) return;
      Logger.SetLogName(ScalarFactory.ScalarToText(value));
    }

    /// <summary>
    /// Logs one debug line. When the second argument is empty, the key itself becomes the value and
    /// its own Name becomes the label. A key item named count holding 5 therefore logs "count: "
    /// followed by DescribeNested of 5. Otherwise a scalar key's text labels the second argument.
    /// Without label text, the value is logged through Describe with no prefix.
    /// </summary>
    internal static void PrintLabeled(Item key, Item value)
    {
      if (key == null) return;
      Scalar keyScalar;
      string label = "";

      if (ItemChecks.IsEmptyItem(value))
      {
        label = key.Name ?? "";
        value = key;
      }
      else
      {
        if ((keyScalar = key as Scalar) != null) label = ScalarFactory.ScalarToText(keyScalar);
      }

      if (StringHelper.HasText(label))
        Logger.LogDebug(label + ": " + ValueFormatter.DescribeNested(value));
      else
        Logger.LogDebug(ValueFormatter.Describe(value));
    }

    /// <summary>
    /// Logs only the name of the scope chosen by ScopeWalker.FindTarget, between line breaks.
    /// Nothing is logged when no scope is found.
    /// </summary>
    internal static void PrintFrame()
    {
      Scope scope = ScopeWalker.FindTarget();
      if (scope == null) return;
      Logger.LogDebug(Environment.NewLine + scope.Name + " »" + Environment.NewLine);
    }

    /// <summary>
    /// Builds the same header as PrintFrame, then adds one indented line per binding. Each value is
    /// read from SymbolTable.RuntimeValues at the binding key's Ordinal, so that ordinal must index
    /// into that table.
    /// </summary>
    internal static void PrintFrameVariables()
    {
      Scope scope = ScopeWalker.FindTarget();
      if (scope == null) return;
      string text = Environment.NewLine + scope.Name + " »" + Environment.NewLine;
      foreach (var binding in scope.Bindings) text += "  - " + binding.Key.Name + ": " + ValueFormatter.DescribeNested(SymbolTable.RuntimeValues[binding.Key.Ordinal]) + Environment.NewLine;
      Logger.LogDebug(text + Environment.NewLine);
    }

    internal static void PrintAndExit(Item arg)
    {
      PrintLabeled(arg, null);
      ExitScript();
    }

    /// <summary>
    /// The exit request is recorded first. In network mode NetworkState.MarkAll(0) is called
    /// instead of Application.Exit; otherwise Application.Exit closes the Windows Forms message
    /// loop.
    /// </summary>
    private static void ExitScript()
    {
      ScriptHost.RequestExit();
      if (ScriptHost.NetworkEnabled)
        NetworkState.MarkAll(0);
      else
        Application.Exit();
    }

    /// <summary>
    /// Halts the script at a breakpoint. Flag 22 is cleared and MarkFirstAndSecond(20) is called
    /// before WaitWhileSet(20) holds this call while flag 20 stays set. String slot 21 is read only
    /// after the wait returns. A reply of exactly "e" exits the application; any other reply lets
    /// the script continue.
    /// </summary>
    private static void Breakpoint(Item arg)
    {
      ProcessState.ClearFlag(22);
      string text = "---   BREAKPOINT";
      if (arg is Scalar label) text += " (" + ScalarFactory.ScalarToText(label) + ")";
      Logger.LogMessage(text + "   ---");
      ProcessState.MarkFirstAndSecond(20);
      ProcessState.WaitWhileSet(20);
      if (!(ProcessState.GetString(21) == "e")) return;
      Application.Exit();
    }

    /// <summary>
    /// Logs a bracketed timestamp with millisecond precision and the month abbreviation in upper
    /// case. A scalar argument is appended after " - " as a label; any other argument adds nothing.
    /// </summary>
    private static void PrintTime(Item arg)
    {
      string stamp = DateTime.Now.ToString("dd MMM yyyy  HH:mm:ss.fff").ToUpper(), suffix = "";
      if (arg is Scalar label) suffix = " - " + ScalarFactory.ScalarToText(label);
      Logger.LogDebug("[" + stamp + "]" + suffix);
    }

    /// <summary>
    /// Plays a tone. When both arguments are empty, the default beep plays. A missing or non-int
    /// frequency cancels the call, even if a duration is given. Frequencies outside 37..32767, the
    /// range Console.Beep accepts, are replaced by 440, so 20 plays at 440 Hz. A missing or non-int
    /// duration becomes 400 ms.
    /// </summary>
    private static void Beep(Item frequencyArg, Item durationArg)
    {
      bool hasFrequency = !ItemChecks.IsEmptyItem(frequencyArg);
      bool hasDuration = !ItemChecks.IsEmptyItem(durationArg);

      if (!hasFrequency && !hasDuration)
      {
        Console.Beep();
        return;
      }

      if (!hasFrequency || !(frequencyArg is Scalar frequencyScalar) || !ScalarFactory.IsIntScalar(frequencyScalar)) return;

      int frequency = ScalarFactory.ScalarToInt(frequencyScalar);

      if (frequency < 37 || frequency > 32767) frequency = 440;
      int duration = 400;

      if (durationArg is Scalar durationScalar && ScalarFactory.IsIntScalar(durationScalar)) duration = ScalarFactory.ScalarToInt(durationScalar);

      Console.Beep(frequency, duration);
    }

    /// <summary>
    /// Marks flag 12 through MarkSecondFlag, and does not return while flag 12 remains set.
    /// </summary>
    private static void ClearConsole()
    {
      ProcessState.MarkSecondFlag(12);
      ProcessState.WaitWhileSet(12);
    }

    /// <summary>
    /// RequestExit runs first in both cases. An int scalar ends the process at once through
    /// Environment.Exit with that code, without going through Application.Exit. Any other argument
    /// falls back to Application.Exit.
    /// </summary>
    private static void ExitWithCode(Item code)
    {
      ScriptHost.RequestExit();
      if (code is Scalar exitCode && ScalarFactory.IsIntScalar(exitCode))
        Environment.Exit(exitCode.IntValue);
      else
        Application.Exit();
    }

    /// <summary>
    /// An empty key returns the whole ActiveState map, which may be null. Otherwise the key's text
    /// names one member. A missing member, or a null ActiveState, gives null instead of throwing.
    /// </summary>
    private static Item GetInput(Item key)
    {
      if (ItemChecks.IsEmptyItem(key)) return AppSettings.ActiveState;

      string name = ItemChecks.ItemToText(key);

      return (AppSettings.ActiveState == null || !AppSettings.ActiveState.Members.ContainsKey(name)) ? null : AppSettings.ActiveState.Members[name];
    }

    /// <summary>
    /// Waits with the same flag sequence as Breakpoint, then parses the text from string slot 21
    /// into the target scalar in place. The target is changed and returned, so the caller's
    /// variable receives the value. A non-scalar target still waits but gets null back.
    /// </summary>
    private static Item ReadInput(Item target)
    {
      ProcessState.ClearFlag(22);
      ProcessState.MarkFirstAndSecond(20);
      ProcessState.WaitWhileSet(20);

      if (!(target is Scalar value)) return null;

      ScalarFactory.AssignParsedText(value, ProcessState.GetString(21));
      return value;
    }

    /// <summary>
    /// The length depends on the item kind: the number of children for a list, the characters of
    /// the scalar's raw text, or the number of members for a map. A scalar "abc" gives 3. Null and
    /// any other kind give 0.
    /// </summary>
    private static Item GetLength(Item arg)
    {
      int length = 0;

      switch (arg)
      {
        case GroupItem group: length = group.Children.Count; break;
        case Scalar scalar: length = ScalarFactory.ScalarToRawText(scalar).Length; break;
        case MapValue map: length = map.Members.Count; break;
        case null: length = 0; break;
      }

      return ScalarFactory.IntScalar(length);
    }

    /// <summary>
    /// Returns true for falsy values: an empty list, an empty string, a zero int, bigint or double,
    /// and false. Maps, null and scalars of any other type return false, because isFalse keeps its
    /// initial value for them.
    /// </summary>
    private static Item Not(Item arg)
    {
      bool isFalse = false;

      switch (arg)
      {
        case GroupItem group: isFalse = group.Children.Count == 0; break;
        case Scalar scalar:
          if (ScalarFactory.IsStringScalar(scalar)) isFalse = StringHelper.IsEmpty(ScalarFactory.ScalarToText(scalar));
          else if (ScalarFactory.IsIntScalar(scalar)) isFalse = scalar.IntValue == 0;
          else if (ScalarFactory.IsBigIntScalar(scalar)) isFalse = scalar.BigIntValue == 0;
          else if (ScalarFactory.IsDoubleScalar(scalar)) isFalse = scalar.DoubleValue == 0;
          else if (ScalarFactory.IsBoolScalar(scalar)) isFalse = !scalar.BoolValue;
          break;
      }

      return ScalarFactory.BoolScalar(isFalse);
    }

    /// <summary>
    /// Returns a snapshot of the local time. totalsecond is the ticks since midnight divided by
    /// 10^7, so 00:00:01.5 gives 1.5. tick is the ticks since the previous midnight divided by
    /// 10^4, which is milliseconds counted from the start of yesterday, so at 00:00:01 it is
    /// 86,401,000. weekday follows DayOfWeek, with Sunday as 0.
    /// </summary>
    private static Item Now()
    {
      DateTime now = DateTime.Now;
      // today is built from the date parts only, so its ticks mark local midnight. yesterday is
      // exactly one day earlier.
      DateTime today = new DateTime(now.Year, now.Month, now.Day);
      DateTime yesterday = today.Subtract(new TimeSpan(1, 0, 0, 0));
      long sinceMidnight = now.Ticks - today.Ticks;
      long sinceYesterday = now.Ticks - yesterday.Ticks;

      return new MapValue{Members = {
        { "year", ScalarFactory.IntScalar(now.Year) },
        { "month", ScalarFactory.IntScalar(now.Month) },
        { "day", ScalarFactory.IntScalar(now.Day) },
        { "hour", ScalarFactory.IntScalar(now.Hour) },
        { "minute", ScalarFactory.IntScalar(now.Minute) },
        { "second", ScalarFactory.IntScalar(now.Second) },
        { "millisecond", ScalarFactory.IntScalar(now.Millisecond) },
        { "totalsecond", ScalarFactory.DoubleScalar(sinceMidnight / 1e7) },
        { "tick", ScalarFactory.DoubleScalar(sinceYesterday / 1e4) },
        { "weekday", ScalarFactory.IntScalar((int) now.DayOfWeek) },
        { "yearday", ScalarFactory.IntScalar(now.DayOfYear) },
        { "fulldate", ScalarFactory.StringScalar(now.ToString("yyyy-MM-dd HH:mm:ss.fff")) }
      }};
    }

    /// <summary>
    /// Writes the Describe text to standard output through Console, not through the Logger that
    /// print uses.
    /// </summary>
    private static void WriteOut(Item arg) => Console.WriteLine(ValueFormatter.Describe(arg));

    /// <summary>
    /// Delays only for a numeric scalar above zero. The delay is stored in NetworkState number slot
    /// 31 before flag 30 is marked. WaitWhileSet(30) then holds the call while that flag stays set.
    /// Zero, negative and non-numeric arguments return immediately.
    /// </summary>
    private static void Pause(Item arg)
    {
      if (!(arg is Scalar amount) || !ScalarFactory.IsNumeric(amount)) return;
      double delay = ScalarFactory.ScalarToDouble(amount);

      if (delay > 0)
      {
        NetworkState.SetNumber(31, delay);
        NetworkState.MarkNetFlag(30);
        NetworkState.WaitWhileSet(30);
      }
    }

    /// <summary>
    /// Converts a code into a one-character string. An int scalar is used directly, so 65 gives
    /// "A". A string scalar is parsed as hexadecimal, so "41" also gives "A". Unparseable strings
    /// and non-scalars give null.
    /// </summary>
    private static Item Unicode(Item arg)
    {
      if (arg is Scalar scalar)
      {
        int code = -1;
        bool valid;

        if (valid = ScalarFactory.IsIntScalar(scalar))
          code = scalar.IntValue;
        else if (ScalarFactory.IsStringScalar(scalar))
          valid = int.TryParse(scalar.StringValue, System.Globalization.NumberStyles.HexNumber, null, out code);

        if (valid)
          return ScalarFactory.StringScalar(((char)code).ToString());
      }

      return null;
    }

    /// <summary>
    /// Appends the Describe text of the second argument to a file. A path with a trailing separator
    /// is skipped without an error. The path scalar is returned in both cases, so the result does
    /// not show whether anything was written.
    /// </summary>
    private static Item AppendFile(List<Item> args)
    {
      if (!(args[0] is Scalar pathScalar)) return null;
      string path = ScalarFactory.ScalarToText(pathScalar);
      string content = ValueFormatter.Describe(args[1]);
      if (StringHelper.LacksTrailingSeparator(path)) File.AppendAllText(path, content);
      return pathScalar;
    }

    /// <summary>
    /// Copies a file and returns a bool scalar. A target without a trailing separator is used as
    /// the full destination path. A target ending in a separator must be an existing directory, and
    /// the source's file name is kept: source C:\a\x.txt with target C:\b\ copies to C:\b\x.txt. A
    /// missing directory or a non-scalar argument gives false.
    /// </summary>
    private static Item CopyPath(List<Item> args)
    {
      Scalar target = null, source;
      if (!((source = args[0] as Scalar) != null && (target = args[1] as Scalar) != null)) return ScalarFactory.FalseScalar;
      string targetPath = ScalarFactory.ScalarToText(target);
      if (!StringHelper.EndsWithSeparator(targetPath)) return ScalarFactory.BoolScalar(FileHelper.CopyFile(ScalarFactory.ScalarToText(source), targetPath));
      if (Directory.Exists(targetPath)) return ScalarFactory.BoolScalar(FileHelper.CopyFile(ScalarFactory.ScalarToText(source), Path.Combine(targetPath, Path.GetFileName(ScalarFactory.ScalarToText(source)))));

      return ScalarFactory.FalseScalar;
    }

    /// <summary>
    /// A trailing separator selects directory deletion, any other path file deletion. The
    /// FileHelper result becomes the bool scalar, and a non-scalar argument gives false.
    /// </summary>
    private static Item DeletePath(Item arg)
    {
      if (!(arg is Scalar pathScalar)) return ScalarFactory.FalseScalar;
      string path = ScalarFactory.ScalarToText(pathScalar);
      bool deleted = false;
      if (StringHelper.EndsWithSeparator(path))
        deleted = FileHelper.DeleteDirectory(path);
      else
        deleted = FileHelper.DeleteFile(path);
      return ScalarFactory.BoolScalar(deleted);
    }

    /// <summary>
    /// Lists the subdirectories of a path given with a trailing separator. Other paths and
    /// non-scalars give an empty list. A backslash is appended to each entry, which matches the
    /// trailing-separator form this file uses for directories.
    /// </summary>
    private static Item ListDirectories(Item arg)
    {
      GroupItem list = new GroupItem();

      if (arg is Scalar pathScalar)
      {
        string directory = ScalarFactory.ScalarToText(pathScalar);

        if (StringHelper.EndsWithSeparator(directory))
          foreach (object entry in Directory.GetDirectories(directory))
            list.Children.Add(ScalarFactory.StringScalar(entry + "\\"));
      }

      return list;
    }

    /// <summary>
    /// A trailing separator is tested with Directory.Exists and any other path with File.Exists. An
    /// existing directory named without the separator therefore reports false.
    /// </summary>
    private static Item PathExists(Item arg)
    {
      if (!(arg is Scalar pathScalar)) return ScalarFactory.FalseScalar;
      string path = ScalarFactory.ScalarToText(pathScalar);

      return ScalarFactory.BoolScalar((StringHelper.EndsWithSeparator(path)) ? Directory.Exists(path) : File.Exists(path));
    }

    /// <summary>
    /// Returns the extension with its leading dot, as Path.GetExtension gives it (".txt"), or an
    /// empty string when there is none. Directory-style paths and non-scalars give null. Any
    /// exception from Path is rethrown with the path in the message.
    /// </summary>
    private static Item GetExtension(Item arg)
    {
      if (arg is Scalar pathScalar)
      {
        string path = ScalarFactory.ScalarToText(pathScalar);

        if (StringHelper.LacksTrailingSeparator(path))
        {
          string extension;

          try
          {
            extension = Path.GetExtension(path);
          }
          catch (Exception ex)
          {
            throw new Exception($"ext error\n‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾\npath: {path}\nerror: {ex.Message}");
          }

          return ScalarFactory.StringScalar(extension);
        }
      }

      return null;
    }

    /// <summary>
    /// Works like GetExtension but returns the file name with its extension. Directory-style paths
    /// and non-scalars give null, and failures are rethrown with the path named.
    /// </summary>
    private static Item GetFileName(Item arg)
    {
      if (arg is Scalar pathScalar)
      {
        string path = ScalarFactory.ScalarToText(pathScalar);

        if (StringHelper.LacksTrailingSeparator(path))
        {
          string fileName;

          try
          {
            fileName = Path.GetFileName(path);
          }
          catch (Exception ex)
          {
            throw new Exception($"filename error\n‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾\npath: {path}\nerror: {ex.Message}");
          }

          return ScalarFactory.StringScalar(fileName);
        }
      }

      return null;
    }

    /// <summary>
    /// Lists the full paths of files directly inside a directory given with a trailing separator;
    /// subdirectories are not searched. Other inputs give an empty list.
    /// </summary>
    private static Item ListFiles(Item arg)
    {
      GroupItem list = new GroupItem();

      if (arg is Scalar pathScalar)
      {
        string directory = ScalarFactory.ScalarToText(pathScalar);

        if (StringHelper.EndsWithSeparator(directory))
          foreach (object entry in Directory.GetFiles(directory))
            list.Children.Add(ScalarFactory.StringScalar((string)entry));
      }

      return list;
    }

    /// <summary>
    /// Returns a map in which every member is present from the start with a neutral value, so any
    /// key can be read even when ok is false and error holds the reason. The path form picks the
    /// branch: no trailing separator means a file, otherwise a directory.
    /// </summary>
    private static Item GetInfo(Item arg)
    {
      if (!(arg is Scalar pathScalar)) return null;
      string path = ScalarFactory.ScalarToText(pathScalar);
      bool loaded = true;

      MapValue info = new MapValue("info");
      info.Members.Add("ok" , ScalarFactory.TrueScalar);        // ok
      info.Members.Add("error" , ScalarFactory.EmptyStringScalar);     // error message
      info.Members.Add("type" , ScalarFactory.EmptyStringScalar);      // dir | file
      info.Members.Add("path" , ScalarFactory.CloneScalarItem(pathScalar));              // full path
      info.Members.Add("filename" , ScalarFactory.EmptyStringScalar);  // filename with extension
      info.Members.Add("name" , ScalarFactory.EmptyStringScalar);      // filename without extension
      info.Members.Add("ext" , ScalarFactory.EmptyStringScalar);       // file extension without dot
      info.Members.Add("size" , ScalarFactory.BigIntScalar(0));   // file size in bytes
      info.Members.Add("parentpath" , ScalarFactory.EmptyStringScalar);
      info.Members.Add("parentname" , ScalarFactory.EmptyStringScalar);


      // For a file, ext drops the leading dot, so report.txt gives ext txt, while name comes from
      // FileHelper.GetFileStem. parentpath ends with a separator, matching the directory form used
      // by the other io builtins.
      if (StringHelper.LacksTrailingSeparator(path)) // file
      {
        if (!File.Exists(path))
        {
          ((Scalar) info.Members["ok"]).BoolValue = false;
          ((Scalar) info.Members["error"]).StringValue = new FileNotFoundException().Message;
        }
        else
        {
          FileInfo fileInfo = null;

          try
          {
            fileInfo = new FileInfo(path);
          }
          catch (Exception ex)
          {
            loaded = false;
            ((Scalar) info.Members["ok"]).BoolValue = false;
            ((Scalar) info.Members["error"]).StringValue = ex.Message;
          }

          // loaded stays true unless the FileInfo constructor threw. In that case fileInfo is null
          // and must not be read.
          if (loaded)
          {
            string fileName = fileInfo.Name;

            ((Scalar) info.Members["type"]).StringValue = "file";
            ((Scalar) info.Members["filename"]).StringValue = fileName;
            ((Scalar) info.Members["name"]).StringValue = FileHelper.GetFileStem(fileInfo);
            // Extension is empty for a file without one, so Substring(1) runs only when a dot is
            // present.
            if (fileInfo.Extension != "") ((Scalar) info.Members["ext"]).StringValue = fileInfo.Extension.Substring(1);
            ((Scalar) info.Members["size"]).BigIntValue = fileInfo.Length;
            ((Scalar) info.Members["path"]).StringValue = fileInfo.FullName;
            ((Scalar) info.Members["parentname"]).StringValue = fileInfo.Directory.Name;
            ((Scalar) info.Members["parentpath"]).StringValue = fileInfo.Directory.FullName + Path.DirectorySeparatorChar;
          }
        }
      }
      else // dir
      {
        // For a directory, filename, ext and size keep their defaults. The parent fields stay
        // empty for a root, whose Parent is null.
        if (!Directory.Exists(path))
        {
          ((Scalar) info.Members["ok"]).BoolValue = false;
          ((Scalar) info.Members["error"]).StringValue = new DirectoryNotFoundException().Message;
        }
        else
        {
          DirectoryInfo directoryInfo = null;

          try
          {
            directoryInfo = new DirectoryInfo(path);
          }
          catch (Exception ex)
          {
            loaded = false;
            ((Scalar) info.Members["ok"]).BoolValue = false;
            ((Scalar) info.Members["error"]).StringValue = ex.Message;
          }

          if (loaded)
          {
            ((Scalar) info.Members["type"]).StringValue = "dir";
            ((Scalar) info.Members["name"]).StringValue = directoryInfo.Name;
            ((Scalar) info.Members["path"]).StringValue = directoryInfo.FullName;
            if (directoryInfo.Parent != null)
            {
              ((Scalar) info.Members["parentname"]).StringValue = directoryInfo.Parent.Name;
              ((Scalar) info.Members["parentpath"]).StringValue = directoryInfo.Parent.FullName + Path.DirectorySeparatorChar;
            }
          }
        }
      }

      return info;
    }

    /// <summary>
    /// Reads a file-style path as text. When FileHelper.ReadAllText reports failure, the result is
    /// an empty string, not null. Exceptions are rethrown with the path named. Directory-style
    /// paths and non-scalars give null.
    /// </summary>
    private static Item ReadFile(Item arg)
    {
      if (!(arg is Scalar pathScalar)) return null;
      string path = ScalarFactory.ScalarToText(pathScalar);

      if (StringHelper.LacksTrailingSeparator(path))
      {
        string content = "";

        try
        {
          if (FileHelper.ReadAllText(path, out string text)) content = text;
        }
        catch (Exception ex)
        {
          throw new Exception($"read error\n‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾\npath: {path}\nerror: {ex.Message}");
        }

        return ScalarFactory.StringScalar(content);
      }

      return null;
    }

    /// <summary>
    /// A non-empty path ending in a separator creates that directory, including any missing
    /// parents, as Directory.CreateDirectory does. Any other path has the second argument's text
    /// written as its content, and non-scalar content writes an empty file. The content string is
    /// returned in both cases.
    /// </summary>
    private static Item WritePath(List<Item> args)
    {
      if (!(args[0] is Scalar pathScalar)) return null;
      string path = ScalarFactory.ScalarToText(pathScalar);
      string content = "";
      if (args[1] is Scalar contentScalar) content = ScalarFactory.ScalarToText(contentScalar);
      if (!string.IsNullOrEmpty(path) && StringHelper.EndsWithSeparator(path)) Directory.CreateDirectory(path); else FileHelper.WriteAllText(path, content);
      return ScalarFactory.StringScalar(content);
    }

    /// <summary>
    /// Keeps the numeric kind. A non-negative int or bigint is returned as the same instance. A
    /// negative one comes back as a new scalar of its own kind, so -5 gives the int 5. Doubles go
    /// through ScalarFromDouble.
    /// </summary>
    private static Item Abs(Item arg) // abs
    {
      if (arg is Scalar value)
      {
        if (ScalarFactory.IsIntegral(value))
          return ScalarFactory.IsIntScalar(value) ? (value.IntValue >= 0 ? value : ScalarFactory.IntScalar(-1 * value.IntValue)) : (value.BigIntValue >= 0 ? value : ScalarFactory.BigIntScalar((-1) * value.BigIntValue));
        if (ScalarFactory.IsDoubleScalar(value))
          return ScalarFactory.ScalarFromDouble(Math.Abs(value.DoubleValue));
      }

      return null;
    }

    /// <summary>
    /// The trig helpers convert any scalar with ScalarToDouble and return a double scalar.
    /// Math.Acos of a value outside [-1, 1] gives NaN, not an error.
    /// </summary>
    private static Item Arccos(Item arg) => arg is Scalar value ? ScalarFactory.DoubleScalar(Math.Acos(ScalarFactory.ScalarToDouble(value))) : null;

    private static Item Arcsin(Item arg) => arg is Scalar value ? ScalarFactory.DoubleScalar(Math.Asin(ScalarFactory.ScalarToDouble(value))) : null;

    private static Item Arctan(Item arg) => arg is Scalar value ? ScalarFactory.DoubleScalar(Math.Atan(ScalarFactory.ScalarToDouble(value))) : null;

    /// <summary>
    /// Integral values are already whole and are returned unchanged. Doubles round up through
    /// ScalarFromDouble, so 2.1 becomes 3.
    /// </summary>
    private static Item Ceil(Item arg) // ceil
    {
      if (arg is Scalar value)
      {
        if (ScalarFactory.IsIntegral(value)) return value;
        else if (ScalarFactory.IsDoubleScalar(value)) return ScalarFactory.ScalarFromDouble(Math.Ceiling(value.DoubleValue));
      }

      return null;
    }

    private static Item Cos(Item arg) => arg is Scalar value ? ScalarFactory.DoubleScalar(Math.Cos(ScalarFactory.ScalarToDouble(value))) : null;

    /// <summary>
    /// Works like Ceil but rounds down, so -2.1 becomes -3.
    /// </summary>
    private static Item Floor(Item arg) // floor
    {
      if (arg is Scalar value)
      {
        if (ScalarFactory.IsIntegral(value)) return value;
        else if (ScalarFactory.IsDoubleScalar(value)) return ScalarFactory.ScalarFromDouble(Math.Floor(value.DoubleValue));
      }

      return null;
    }

    /// <summary>
    /// Natural logarithm. Math.Log gives negative infinity for 0 and NaN for a negative number.
    /// </summary>
    private static Item Ln(Item arg) => arg is Scalar value ? ScalarFactory.DoubleScalar(Math.Log(ScalarFactory.ScalarToDouble(value))) : null;

    /// <summary>
    /// Uses Math.Log with an explicit base, so 8 with base 2 gives 3.
    /// </summary>
    private static Item Log(List<Item> args) => ((args[0] is Scalar value) && (args[1] is Scalar logBase)) ? ScalarFactory.DoubleScalar(Math.Log(ScalarFactory.ScalarToDouble(value), ScalarFactory.ScalarToDouble(logBase))) : null;

    /// <summary>
    /// Two int scalars give an int. Any other numeric pair, including int with bigint, is compared
    /// as doubles, so 2 and 3.5 give 3.5. A non-numeric scalar or a non-scalar gives null.
    /// </summary>
    private static Item Max(List<Item> args) // max
    {
      if ((args[0] is Scalar first) && (args[1] is Scalar second))
      {
        if (ScalarFactory.IsIntScalar(first) && ScalarFactory.IsIntScalar(second)) return ScalarFactory.IntScalar(Math.Max(ScalarFactory.ScalarToInt(first), ScalarFactory.ScalarToInt(second)));
        if (ScalarFactory.IsNumeric(first) && ScalarFactory.IsNumeric(second)) return ScalarFactory.DoubleScalar(Math.Max(ScalarFactory.ScalarToDouble(first), ScalarFactory.ScalarToDouble(second)));
      }

      return null;
    }

    /// <summary>
    /// Mirrors Max, using Math.Min.
    /// </summary>
    private static Item Min(List<Item> args) // min
    {
      if ((args[0] is Scalar first) && (args[1] is Scalar second))
      {
        if (ScalarFactory.IsIntScalar(first) && ScalarFactory.IsIntScalar(second)) return ScalarFactory.IntScalar(Math.Min(ScalarFactory.ScalarToInt(first), ScalarFactory.ScalarToInt(second)));
        if (ScalarFactory.IsNumeric(first) && ScalarFactory.IsNumeric(second)) return ScalarFactory.DoubleScalar(Math.Min(ScalarFactory.ScalarToDouble(first), ScalarFactory.ScalarToDouble(second)));
      }

      return null;
    }

    /// <summary>
    /// Accepts integral operands only. A non-int dividend is computed as a BigInteger and gives a
    /// bigint. Two ints use the int remainder, whose sign follows the dividend, so -7 mod 3 gives
    /// -1. A zero divisor throws DivideByZeroException.
    /// </summary>
    private static Item Mod(List<Item> args) // mod
    {
      if (!(args[0] is Scalar dividend) || !ScalarFactory.IsIntegral(dividend) || !(args[1] is Scalar divisor) || !ScalarFactory.IsIntegral(divisor)) return null;

      return !ScalarFactory.IsIntScalar(dividend)
        ? ScalarFactory.BigIntScalar(ScalarFactory.ScalarToBigInt(dividend) % ScalarFactory.ScalarToBigInt(divisor))
        : (ScalarFactory.IsIntScalar(divisor) ? ScalarFactory.IntScalar(ScalarFactory.ScalarToInt(dividend) % ScalarFactory.ScalarToInt(divisor)) : ScalarFactory.IntScalar(ScalarFactory.ScalarToInt(dividend)));
    }

    /// <summary>
    /// Always returns a double, so 2 to the power 10 gives 1024.0 even for int inputs.
    /// </summary>
    private static Item Power(List<Item> args) => ((args[0] is Scalar value) && (args[1] is Scalar exponent)) ? ScalarFactory.DoubleScalar(Math.Pow(ScalarFactory.ScalarToDouble(value), ScalarFactory.ScalarToDouble(exponent))) : null;

    private static Item Sin(Item arg) => arg is Scalar value ? ScalarFactory.DoubleScalar(Math.Sin(ScalarFactory.ScalarToDouble(value))) : null;

    /// <summary>
    /// Hands the scalar itself to BigIntMath.SquareRoot, without converting it to a double first.
    /// </summary>
    private static Item Sqrt(Item arg) // sqrt
    {
      return (arg is Scalar value) ? BigIntMath.SquareRoot(value) : null;
    }

    private static Item Tan(Item arg) => arg is Scalar value ? ScalarFactory.DoubleScalar(Math.Tan(ScalarFactory.ScalarToDouble(value))) : null;

    /// <summary>
    /// Splits text into one-character strings, so "ab" gives a and b; non-scalars give an empty
    /// list. ToCharArray works in UTF-16 units, so a surrogate pair becomes two entries.
    /// </summary>
    private static Item Chars(Item arg) // chars
    {
      GroupItem list = new GroupItem();
      if (arg is Scalar value) foreach (object character in ScalarFactory.ScalarToText(value).ToCharArray()) list.Children.Add(ScalarFactory.StringScalar(character.ToString()));

      return list;
    }

    /// <summary>
    /// Reports whether part occurs in value, using culture-sensitive IndexOf. The match bounds are
    /// written into the third and fourth arguments when those are scalars. For "hello" and "ll",
    /// start is 2 and end is 4, exclusive. When there is no match, start is -1 and end is -1 plus
    /// the part's length.
    /// </summary>
    private static Item Contains(List<Item> args) // contains
    {
      if (!(args[0] is Scalar value) || !(args[1] is Scalar part)) return ScalarFactory.FalseScalar;
      int start = ScalarFactory.ScalarToText(value).IndexOf(ScalarFactory.ScalarToText(part));
      int end = start + ScalarFactory.ScalarToText(part).Length;
      if (args[2] is Scalar startTarget) ScalarFactory.SetIntValue(startTarget, start, false);
      if (args[3] is Scalar endTarget) ScalarFactory.SetIntValue(endTarget, end, false);
      return ScalarFactory.BoolScalar((start >= 0));
    }

    /// <summary>
    /// A non-scalar on either side gives false, not null. The comparison is culture-sensitive, as
    /// string.EndsWith(string) is.
    /// </summary>
    private static Item EndsWith(List<Item> args) => ((args[0] is Scalar value) && (args[1] is Scalar part)) ? ScalarFactory.BoolScalar(ScalarFactory.ScalarToText(value).EndsWith(ScalarFactory.ScalarToText(part))) : ScalarFactory.FalseScalar;

    /// <summary>
    /// An empty start searches from 0, and an int start searches from that position; -1 means not
    /// found. A start beyond the text length makes IndexOf throw ArgumentOutOfRangeException. Any
    /// other start gives null.
    /// </summary>
    private static Item IndexOf(List<Item> args)  // index
    {
      if (!(args[0] is Scalar value) || !(args[1] is Scalar part)) return null;
      Item startArg = args[2];
      if (ItemChecks.IsEmptyItem(startArg)) return ScalarFactory.IntScalar(ScalarFactory.ScalarToText(value).IndexOf(ScalarFactory.ScalarToText(part)));
      if (startArg is Scalar start && ScalarFactory.IsIntScalar(start)) return ScalarFactory.IntScalar(ScalarFactory.ScalarToText(value).IndexOf(ScalarFactory.ScalarToText(part), start.IntValue));
      return null;
    }

    /// <summary>
    /// Accepts only string text, an int position and a string insertion. The position must be
    /// strictly below the text length, so "abc" with 1 and "X" gives "aXbc". Position 3 on "abc"
    /// gives null, as does any empty text.
    /// </summary>
    private static Item Insert(List<Item> args) // insert
    {
      return (args[0] is Scalar value && value.ScalarType == Phase.String &&
        args[1] is Scalar position && position.ScalarType == Phase.Int &&
        ScalarFactory.ScalarToInt(position) >= 0 && 
        ScalarFactory.ScalarToInt(position) < ScalarFactory.ScalarToText(value).Length &&
        args[2] is Scalar insertion && insertion.ScalarType == Phase.String
      ) ? ScalarFactory.StringScalar(ScalarFactory.ScalarToText(value).Insert(ScalarFactory.ScalarToInt(position), ScalarFactory.ScalarToText(insertion))) : null;
    }

    /// <summary>
    /// Splits on LF and strips one trailing CR from each piece, so "a\r\nb" gives a and b. Empty
    /// lines are kept, so a trailing newline yields a final empty entry. Text that fails HasText
    /// gives an empty list.
    /// </summary>
    private static Item Lines(Item arg) // lines
    {
      GroupItem list = new GroupItem();

      if (arg is Scalar value)
      {
        string text = ScalarFactory.ScalarToText(value);

        if (StringHelper.HasText(text))
          foreach (object part in text.Split('\n'))
          {
            string line = part.ToString();
            if (line.EndsWith("\r")) line = line.Remove(line.Length - 1);
            list.Children.Add(ScalarFactory.StringScalar(line));
          }
      }

      return list;
    }

    /// <summary>
    /// ToLower here and ToUpper below use the current culture's casing rules.
    /// </summary>
    private static Item ToLower(Item arg) => arg is Scalar value ? ScalarFactory.StringScalar(ScalarFactory.ScalarToText(value).ToLower()) : null;

    /// <summary>
    /// Replaces every occurrence. String.Replace throws ArgumentException when the old text is
    /// empty.
    /// </summary>
    private static Item Replace(List<Item> args) => ((args[0] is Scalar value) && (args[1] is Scalar oldText) && (args[2] is Scalar newText)) ? ScalarFactory.StringScalar(ScalarFactory.ScalarToText(value).Replace(ScalarFactory.ScalarToText(oldText), ScalarFactory.ScalarToText(newText))) : null;

    private static Item Section(List<Item> args) // section
    {
      // start must be a non-negative int below the text's length. When the length argument is
      // missing, the section runs to the end. A length that runs past the end gives an empty string
      // rather than null: "hello" with 1,3 gives "ell", with 1,9 gives "".
      if (!(args[0] is Scalar value) || (!((args[1] is Scalar start) && ScalarFactory.IsIntScalar(start))) || ScalarFactory.ScalarToInt(start) < 0 || (ScalarFactory.ScalarToText(value).Length <= ScalarFactory.ScalarToInt(start))) return null;

      // -1 marks a rejected length. It stays when the count is not an int or runs past the end,
      // and the last line turns it into an empty string.
      int length = -1;
      Item lengthArg = args[2];

      // With no length argument the section runs to the end, so "hello" from 1 gives "ello".
      if (ItemChecks.IsEmptyItem(lengthArg))
        length = ScalarFactory.ScalarToText(value).Length - ScalarFactory.ScalarToInt(start);
      else
      {
        if ((lengthArg is Scalar count) && ScalarFactory.IsIntScalar(count) && !(ScalarFactory.ScalarToText(value).Length < (ScalarFactory.ScalarToInt(start) + ScalarFactory.ScalarToInt(count))))
          length = ScalarFactory.ScalarToInt(count);
      }

      return (length >= 0) ? ScalarFactory.StringScalar(ScalarFactory.ScalarToText(value).Substring(ScalarFactory.ScalarToInt(start), length)) : ScalarFactory.EmptyStringScalar;
    }

    /// <summary>
    /// Splits on the whole separator string, not on its individual characters, and drops pieces
    /// that are empty or whitespace-only. So "a,,b" with "," gives a and b.
    /// </summary>
    private static Item Split(List<Item> args) // split
    {
      GroupItem list = new GroupItem();

      if ((args[0] is Scalar value) && (args[1] is Scalar separator))
        foreach (object part in ScalarFactory.ScalarToText(value).Split(new[] { ScalarFactory.ScalarToText(separator) }, StringSplitOptions.None))
        {
          string text = part.ToString();
          if (!string.IsNullOrWhiteSpace(text)) list.Children.Add(ScalarFactory.StringScalar(text));
        }

      return list;
    }

    private static Item StartsWith(List<Item> args) => ((args[0] is Scalar value) && (args[1] is Scalar part)) ? ScalarFactory.BoolScalar(ScalarFactory.ScalarToText(value).StartsWith(ScalarFactory.ScalarToText(part))) : ScalarFactory.FalseScalar;

    /// <summary>
    /// Passes the text to CollectionUtil.ToValueList. Only the first argument is read.
    /// </summary>
    private static Item Bytes(Item arg) => arg is Scalar value ? CollectionUtil.ToValueList(ScalarFactory.ScalarToText(value)) : null;

    /// <summary>
    /// Removes leading and trailing characters that char.IsWhiteSpace accepts.
    /// </summary>
    private static Item Trim(Item arg) => arg is Scalar value ? ScalarFactory.StringScalar(ScalarFactory.ScalarToText(value).Trim()) : null;

    private static Item ToUpper(Item arg) => arg is Scalar value ? ScalarFactory.StringScalar(ScalarFactory.ScalarToText(value).ToUpper()) : null;

    /// <summary>
    /// Splits on spaces, tabs, CR and LF and drops empty pieces, so "a  b\n" gives a and b.
    /// </summary>
    private static Item Words(Item arg) // words
    {
      GroupItem list = new GroupItem();

      if (arg is Scalar value)
        foreach (object part in ScalarFactory.ScalarToText(value).Split(' ', '\t', '\r', '\n'))
        {
          string text = part.ToString();
          if (StringHelper.HasText(text)) list.Children.Add(ScalarFactory.StringScalar(text));
        }

      return list;
    }

    /// <summary>
    /// Looks up the key's text in ItemStorage. Bank.Second entries come back as a single variable
    /// and Bank.Third entries as a list. Any other scope, or a missing key, gives null.
    /// </summary>
    private static Item StorageGet(Item arg)
    {
      if (arg is Scalar key)
      {
        StorageItem entry; if ((entry = ItemStorage.FindItem(ScalarFactory.ScalarToText(key))) != null)
        {
          if (entry.Scope == Bank.Second) return ItemStorage.ToVariable(entry);
          if (entry.Scope == Bank.Third) return ItemStorage.ToValueList(entry);
        }
      }

      return null;
    }

    /// <summary>
    /// Stores a scalar or a list under the key's text and always returns null. The third argument
    /// selects persistence, which defaults to true when that argument is empty. Values of any other
    /// kind are ignored.
    /// </summary>
    private static Item StorageSet(List<Item> args)
    {
      if (args[0] is Scalar key)
      {
        Scalar persist = args[2] as Scalar; 
        if (ItemChecks.IsEmptyItem(persist)) persist = ScalarFactory.TrueScalar;

        if (args[1] is Scalar scalarValue)
          ItemStorage.SetFromVariable(ScalarFactory.ScalarToText(key), scalarValue, persist.BoolValue);
        else if (args[1] is GroupItem listValue)
          ItemStorage.SetItem(ScalarFactory.ScalarToText(key), listValue, persist.BoolValue);
      }

      return null;
    }

    /// <summary>
    /// Returns the character at a zero-based index as a one-character string, so "abc" with 1 gives
    /// "b". A non-string text, a non-int index or an index outside the text gives null.
    /// </summary>
    private static Item CharAt(List<Item> args)
    {
      return (((args[0] is Scalar value && ScalarFactory.IsStringScalar(value)) && args[1] is Scalar index &&
        ScalarFactory.IsIntScalar(index) && ScalarFactory.ScalarToInt(index) >= 0 && ScalarFactory.ScalarToText(value).Length > ScalarFactory.ScalarToInt(index)
      )) ? ScalarFactory.StringScalar(ScalarFactory.ScalarToText(value)[ScalarFactory.ScalarToInt(index)].ToString()) : null;
    }

    /// <summary>
    /// Searches a list for a scalar needle and compares by the needle's type. Strings compare by
    /// text. Ints, bigints and doubles are compared after converting each candidate to that type,
    /// and bools by truthiness. A non-scalar element met before any match ends the search with
    /// false.
    /// </summary>
    private static Item ListContains(List<Item> args)
    {
      if ((args[0] as GroupItem) is GroupItem list && 
          (args[1] as Scalar) is Scalar needle)
        foreach (Item entry in list.Children)
        {
          if (!(entry is Scalar candidate)) return ScalarFactory.FalseScalar;

          if (needle.ScalarType == Phase.String)
          {
            if (ScalarFactory.ScalarToText(candidate) == ScalarFactory.ScalarToText(needle)) return ScalarFactory.TrueScalar;
          }
          else if (needle.ScalarType == Phase.Int)
          {
            if (ScalarFactory.TryScalarToInt(candidate, out int intValue) && intValue == ScalarFactory.ScalarToInt(needle)) return ScalarFactory.TrueScalar;
          }
          else if (needle.ScalarType == Phase.BigInt)
          {
            if (ScalarFactory.TryScalarToBigInt(candidate, out BigInteger bigValue) && bigValue == ScalarFactory.ScalarToBigInt(needle)) return ScalarFactory.TrueScalar;
          }
          else if (needle.ScalarType == Phase.Double)
          {
            if (ScalarFactory.TryScalarToDouble(candidate, out double doubleValue) && doubleValue == ScalarFactory.ScalarToDouble(needle)) return ScalarFactory.TrueScalar;
          }
          else if (needle.ScalarType == Phase.Bool)
          {
            if (ScalarFactory.ScalarIsTruthy(candidate) == ScalarFactory.ScalarIsTruthy(needle)) return ScalarFactory.TrueScalar;
          }
        }

      return ScalarFactory.FalseScalar;
    }

    /// <summary>
    /// Filled by LoadConstants and keyed by constant name. Holds the values computed at load time.
    /// </summary>
    internal static Dictionary<string, Item> Constants = new Dictionary<string, Item>();
    /// <summary>
    /// Drives LoadConstants. Each name needs a matching case in CreateConstant.
    /// </summary>
    internal static List<string> ConstantNames = new List<string> // List of predefined constant names
      {
        "appname",
        "carriagereturn",
        "linefeed",
        "newline",
        "screensize",
        "tab",
        "tillversion",
        
        "io.currentdir",

        "math.e",
        "math.pi"};
    /// <summary>
    /// Builtin names grouped by prefix. A name without a case label in CallBuiltin falls through to
    /// Item.Default there.
    /// </summary>
    public static List<string> BuiltinNames = new List<string>{
            "@",
            "@author",
            "@b",
            "@e",
            "@exit",
            "@f",
            "@fv",
            "@k",
            "@logdir",
            "@logname",
            "@time",
            "@title",
            "beep",
            "clear",
            "exit",
            "in",
            "input",
            "keyof",
            "len",
            "not",
            "now",
            "null",
            "out",
            "pause",
            "print",
            "random",
            "unicode",

            "io.append",
            "io.copy",
            "io.delete",
            "io.directories",
            "io.exists",
            "io.ext",
            "io.filename",
            "io.files",
            "io.info",
            "io.read",
            "io.write",

            "math.abs",
            "math.arccos",
            "math.arcsin",
            "math.arctan",
            "math.ceil",
            "math.cos",
            "math.floor",
            "math.ln",
            "math.log",
            "math.max",
            "math.min",
            "math.mod",
            "math.power",
            "math.sin",
            "math.sqrt",
            "math.tan",
            "number.of",
            "storage.clear",
            "storage.exists",
            "storage.get",
            "storage.save",
            "storage.set",
            "storage.unset",

            "string.chars",
            "string.contains",
            "string.end",
            "string.index",
            "string.insert",
            "string.lines",
            "string.lower",
            "string.replace",
            "string.section",
            "string.split",
            "string.start",
            "string.bytes",
            "string.trim",
            "string.upper",
            "string.words",

            "bool.of",
            "char.at",
            "list.in",
            "number.of"
    };
    /// <summary>
    /// Maps each builtin name to its argument count. The helpers read args at fixed positions, for
    /// example four for string.contains and three for string.section.
    /// </summary>
    internal static Dictionary<string, byte> BuiltinArities = new Dictionary<string, byte>{
            { "@", 1 },
            { "@author", 1 },
            { "@b", 1 },
            { "@e", 1 },
            { "@exit", 1 },
            { "@f", 0 },
            { "@fv", 0 },
            { "@k", 2 },
            { "@logdir", 1 },
            { "@logname", 1 },
            { "@time", 1 },
            { "@title", 1 },
            { "beep", 2 },
            { "clear", 0 },
            { "exit", 1 },
            { "in", 1 },
            { "input", 1 },
            { "keyof", 1 },
            { "len", 1 },
            { "not", 1 },
            { "now", 0 },
            { "null", 1 },
            { "out", 1 },
            { "pause", 1 },
            { "print", 1 },
            { "random", 0 },
            { "unicode", 1 },

            { "io.append", 2 },
            { "io.copy", 2 },
            { "io.delete", 1 },
            { "io.directories", 1 },
            { "io.exists", 1 },
            { "io.ext", 1 },
            { "io.filename", 1 },
            { "io.files", 1 },
            { "io.info", 1 },
            { "io.read", 1 },
            { "io.write", 2 },

            { "math.abs", 1 },
            { "math.arccos", 1 },
            { "math.arcsin", 1 },
            { "math.arctan", 1 },
            { "math.ceil", 1 },
            { "math.cos", 1 },
            { "math.floor", 1 },
            { "math.ln", 2 },
            { "math.log", 2 },
            { "math.max", 2 },
            { "math.min", 2 },
            { "math.mod", 2 },
            { "math.power", 2 },
            { "math.sin", 1 },
            { "math.sqrt", 1 },
            { "math.tan", 1 },

            { "string.chars", 1 },
            { "string.contains", 4 },
            { "string.end", 2 },
            { "string.index", 3 },
            { "string.insert", 3 },
            { "string.lines", 1 },
            { "string.lower", 1 },
            { "string.replace", 3 },
            { "string.section", 3 },
            { "string.split", 2 },
            { "string.start", 2 },
            { "string.upper", 1 },
            { "string.words", 1 },
            { "string.bytes", 2 },
            { "string.trim", 1 },

            { "storage.clear", 0 },
            { "storage.exists", 1 },
            { "storage.get", 1 },
            { "storage.save", 0 },
            { "storage.set", 3 },
            { "storage.unset", 1 },

            { "bool.of", 1 },
            { "char.at", 2  },
            { "io.currentdir", 0 },
            { "list.in", 2 },
            { "number.of", 1 }
    };
    /// <summary>
    /// Maps each builtin name to a default item grouped by kind. Action builtins get Item.Default,
    /// scalar results get NewScalar, and list results get EmptyList. now and io.info get EmptyMap.
    /// </summary>
    internal static Dictionary<string, Item> BuiltinDefaults = new Dictionary<string, Item>
    {
            { "@", Item.Default },
            { "@author", Item.Default },
            { "@b", Item.Default },
            { "@e", Item.Default },
            { "@exit", Item.Default },
            { "@f", Item.Default },
            { "@fv", Item.Default },
            { "@k", Item.Default },
            { "@logdir", Item.Default },
            { "@logname", Item.Default },
            { "@time", Item.Default },
            { "@title", Item.Default },
            { "beep", Item.Default },
            { "clear", Item.Default },
            { "exit", Item.Default },
            { "in", Item.Default },
            { "input", ScalarFactory.NewScalar },
            { "keyof", ScalarFactory.NewScalar },
            { "len", ScalarFactory.NewScalar },
            { "not", ScalarFactory.NewScalar },
            { "now", MapMerger.EmptyMap },
            { "null", ScalarFactory.NewScalar },
            { "out", ScalarFactory.NewScalar },
            { "pause", Item.Default },
            { "print", ScalarFactory.NewScalar },
            { "random", ScalarFactory.NewScalar },
            { "unicode", ScalarFactory.NewScalar },

            { "io.append", ScalarFactory.NewScalar },
            { "io.copy", ScalarFactory.NewScalar },
            { "io.delete", ScalarFactory.NewScalar },
            { "io.directories", ListFactory.EmptyList },
            { "io.exists", ScalarFactory.NewScalar },
            { "io.ext", ScalarFactory.NewScalar },
            { "io.filename", ScalarFactory.NewScalar },
            { "io.files", ListFactory.EmptyList },
            { "io.info", MapMerger.EmptyMap },
            { "io.read", ScalarFactory.NewScalar },
            { "io.write", ScalarFactory.NewScalar },

            { "math.abs", ScalarFactory.NewScalar },
            { "math.arccos", ScalarFactory.NewScalar },
            { "math.arcsin", ScalarFactory.NewScalar },
            { "math.arctan", ScalarFactory.NewScalar },
            { "math.ceil", ScalarFactory.NewScalar },
            { "math.cos", ScalarFactory.NewScalar },
            { "math.floor", ScalarFactory.NewScalar },
            { "math.ln", ScalarFactory.NewScalar },
            { "math.log", ScalarFactory.NewScalar },
            { "math.max", ScalarFactory.NewScalar },
            { "math.min", ScalarFactory.NewScalar },
            { "math.mod", ScalarFactory.NewScalar },
            { "math.power", ScalarFactory.NewScalar },
            { "math.sin", ScalarFactory.NewScalar },
            { "math.sqrt", ScalarFactory.NewScalar },
            { "math.tan", ScalarFactory.NewScalar },

            { "string.chars", ListFactory.EmptyList },
            { "string.contains", ScalarFactory.NewScalar },
            { "string.end", ScalarFactory.NewScalar },
            { "string.index", ScalarFactory.NewScalar },
            { "string.insert", ScalarFactory.NewScalar },
            { "string.lines", ListFactory.EmptyList },
            { "string.lower", ScalarFactory.NewScalar },
            { "string.replace", ScalarFactory.NewScalar },
            { "string.section", ScalarFactory.NewScalar },
            { "string.split", ListFactory.EmptyList },
            { "string.start", ScalarFactory.NewScalar },
            { "string.upper", ScalarFactory.NewScalar },
            { "string.words", ListFactory.EmptyList },
            { "string.bytes", ListFactory.EmptyList },
            { "string.trim", ScalarFactory.NewScalar },

            { "storage.clear", Item.Default },
            { "storage.exists", ScalarFactory.NewScalar },
            { "storage.get", Item.Default },
            { "storage.save", Item.Default },
            { "storage.set", Item.Default },
            { "storage.unset", Item.Default },

            { "bool.of", ScalarFactory.NewScalar },
            { "char.at", ScalarFactory.NewScalar },
            { "io.currentdir", ScalarFactory.NewScalar },
            { "list.in", ScalarFactory.NewScalar },
            { "number.of", ScalarFactory.NewScalar }
    };
  }
}
