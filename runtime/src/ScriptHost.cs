namespace till.runtime
{
  using System.Linq;
  using System;
  using System.IO;
  using System.Runtime.InteropServices;
  using System.Resources;
  using Newtonsoft.Json;
  using System.Windows.Forms;
  using System.Drawing;
  using System.Threading.Tasks;

public class ScriptHost
  {
    public static string Title
      {
      get { return Logger.ErrorText; }
      }

    public static bool HasValidArguments() { return AppTools.IsMainAssembly(); }

    public static System.Resources.ResourceSet Resources;
    internal static ScriptCompiler Parser;
    static Structurer structurer;
    static IdleTimer idleTimer;
    public static int DefaultTimeout;
    public static bool ConsoleEnabled;
    public static bool NetworkEnabled;
    public static bool ConsoleReady;
    public static bool AttachOnStart;
    public static bool Initialized;
    public static bool SystemStarted;
    public static bool ConsoleStarted;
    public static bool ConsoleAttached;
    public static bool ExitRequested;

    public static string ScriptPrefix = "";
    public static string ScriptSuffix = "";
    public static SavedState ScreenLocation = null;

    public static Point ScreenPosition
      {
      get {
        return new Point(ScreenLocation.Width, ScreenLocation.Height);
        }
      }

    public static void SetScreenPosition(Point position)
      {
      ScreenLocation.Width = position.X;
      ScreenLocation.Height = position.Y;
      ScreenLocation.Save();
      }

    public static void SetArguments(string[] args) { AppSettings.ActiveState = AppTools.CreateArgs(args); }

    static System.Threading.Tasks.Task exitTask;

    [DllImport("kernel32.dll")]
    static extern bool AttachConsole(int processId);

    internal static FileInfo ScriptFile = null;
    internal static string ScriptName;

    public static void SetScript(FileInfo file)
      {
      ScriptFile = file;
      ScriptName = FileHelper.GetFileStem(file);
      }

    public static void InitializeMainModule() { TextCipher.Initialize(); }

    public static void InitializeConsoleSession() { Logger.Init(); }

    public static void StartConsole()
      {
      if (!ConsoleStarted && ConsoleReady)
        {
        ItemStorage.Initialize();
        ConsoleStarted = true;
        }
      }

    public static void InitializeProcessState()
      {
      if (Initialized) return;
      ProcessState.Initialize();
      }

    public static void InitializeNetworkState()
      {
      if (Initialized) return;
      NetworkState.Initialize();
      }

    public static void InitializeAll()
      {
      InitializeMainModule();
      InitializeConsoleSession();
      OperatorTable.InitializeTables();
      Builtins.LoadConstants();
      StartConsole();
      }

    public static void Initialize()
      {
      if (!SystemStarted)
        {
        SystemStarted = true;
        Builtins.LoadConstants();
        }

      StartConsole();

      if (AttachOnStart && !ConsoleAttached)
        {
        ConsoleAttached = true;
        if (Environment.OSVersion.Platform == PlatformID.Win32NT) AttachConsole(-1);
        }

      if (!Initialized)
        {
        Initialized = true;

        if (ConsoleEnabled) ProcessState.Initialize();
        if (NetworkEnabled) NetworkState.Initialize();
        }
      }

    public static void Reset()
      {
      Logger.ClearBuffers();
      SymbolTable.Reset();
      ComponentRegistry.ClearInstances();
      }

    static void CreateExitTask() {
    exitTask = new Task(() => {
    if (ConsoleEnabled) ProcessState.Reset();
    if (NetworkEnabled) NetworkState.Reset();

      SymbolTable.Executor.ResolveSelf();

      if (NetworkEnabled) NetworkState.MarkAll(0);
      else System.Environment.Exit(0);
      });
      }

    public static bool ParseSource(string source)
      {
      SymbolTable.Executor = new GuardedSequence();

      Parser = new ScriptCompiler(source, null);
      return Parser.Succeeded && Parser.Run() ;
      }

    public static bool CompileProgram() {

      structurer = new Structurer(Parser);
      return structurer.TryStructure();
      }

    public static void CollectNames()
      {
      foreach(Expression expression in SymbolTable.ItemsById.Values)
        {
        var name = expression.Name;
        if (!SymbolTable.TypeNames.Contains(name)) SymbolTable.TypeNames.Add(name);
        }

      foreach(string functionName in SymbolTable.FunctionNames)
        {
        if (!SymbolTable.TypeNames.Contains(functionName)) SymbolTable.TypeNames.Add(functionName);
        }

      foreach(BlockNode frame in SymbolTable.Frames)
        {
        foreach (SymbolSlot slot in frame.Items)
          {
          var recordName = slot.Record.Name;
          if (!SymbolTable.TypeNames.Contains(recordName)) SymbolTable.TypeNames.Add(recordName);
          }
        }
      }

    public static void Run()
      {
      if (NetworkEnabled)
        {
        idleTimer = new IdleTimer();
        idleTimer.StartTimers();
        }

      ExitRequested = false;
      CreateExitTask();
      exitTask.Start();
      }

    public static void RequestExit() {
    ExitRequested = true;
      }

    public static void StopAll()
      {
      if (!Initialized) return;

      if (ConsoleEnabled) ProcessState.Reset();
      if (NetworkEnabled) NetworkState.Reset();

      ExitRequested = true;
      }

    public static void EchoInput(string text)
      {
      var json = StateExporter.ExportToJson();
      StateLoader.Load(json);
      }

    public static void WriteOutput(string text) { StateLoader.Load(AppTools.DecodeText(text)); }

    public static bool IsFlagSet(byte key) { return ProcessState.GetFlag(key); }

    public static bool IsNetFlagSet(byte key) { return NetworkState.GetFlag(key); }

    public static string GetText(byte key) { return NetworkState.GetString(key); }

    public static double GetNumber(byte key) { return NetworkState.GetNumber(key); }

    public static bool TryParseOption(bool first, bool second, ref string message) { return AppTools.CompileProgram(first, second, ref message); }

    public static bool SaveProgram()
      {
      var text = BuildCompiledText();
      return FileHelper.WriteAllText(System.IO.Path.Combine(AppSettings.CacheFolder, ScriptName + ".till"), text);
      }

    public static string BuildSourceText()
      {
      System.Text.StringBuilder builder = new System.Text.StringBuilder();
      Parser.Lines.ToList().ForEach(line => builder.AppendLine(line.Source));
      return builder.ToString();
      }

    public static string BuildCompiledText()
      {
      System.Text.StringBuilder builder = new System.Text.StringBuilder();

      Parser.Statements.ToList().ForEach(line => {
        builder.Append(line.Label);
        if (line.IsText) builder.AppendLine(line.Text);
        else {
          int index = 0;
          int count = line.Cells.Count;

          line.Cells.ToList().ForEach(delegate (Cell t) {
            builder.Append(t.Text);
            if (++index < count) builder.Append(" ");
            });
          builder.AppendLine();
          }
        });

      return builder.ToString().TrimEnd();
      }

    public static string SanitizedName {
      get { return ScriptName.ToUpper().Replace("-"," ").Replace("_"," ").Replace("."," "); }
      }

    public static string GetExecutablePath(string name)
      {
      string currentDirectory = System.IO.Directory.GetCurrentDirectory();
      char separator = System.IO.Path.DirectorySeparatorChar;
      return string.Concat(currentDirectory, separator.ToString(), name, ".exe");
      }

    public ScriptHost() { }
  }
}
