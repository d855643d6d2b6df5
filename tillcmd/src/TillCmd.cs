/*
 * Takes a Till file path and single-letter options from the command line, packs the options into a
 * number, and runs TillLauncher.exe with the quoted path and that number. The launcher's stdout,
 * stderr or exit code is captured. A nonzero exit code is turned into a message, which for code 4
 * is read from a .tillerror file. The process then exits with the launcher's code, or with 255 if
 * the launcher did not start.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace till.tillcmd {
  class TillCmd {
    static void Main(string[] args) {
      byte argslen = (byte)args.Length;
      string FilePath = "";
      bool reset = false;
      bool UI = true;
      bool fast = false;
      bool execute = false;
      bool module = false;
      bool ok = true;
      int ExitCode = 0;
      if((ok = argslen > 0)) {
        FilePath = args[0];
        if(argslen > 1) {
          // All options after the path are joined, so "r u" and "ru" are the same; each letter may
          // appear once, and a repeated or unknown letter stops parsing with a usage error.
          string argstr = "";
          for(int i = 1; i < args.Length; i++)
            argstr += args[i];
          foreach(char arg in argstr.ToLower().ToCharArray()) {
            if(!reset && arg == 'r')
              reset = true;
            else
            if(UI && arg == 'u')
              UI = false;
            else
            if(!fast && arg == 'f')
              fast = true;
            else
            if(!execute && arg == 'x')
              execute = true;
            else
            if(!module && arg == 'm')
              module = true;
            else {
              ok = false;
              Console.WriteLine(usagemsg("Arguments error!"));
              break;
            }
          }//foreach
          // Fast mode needs the UI flag, which 'u' clears, so the two letters conflict.
          if(ok && fast && !UI) {
            ok = false;
            Console.WriteLine(usagemsg("Arguments error!\n\nCannot use options 'f' and 'u' together. If meant to run in fast mode, then drop option 'u'."));
          }
        }//if > 1
      }
      else {
        Console.WriteLine(usagemsg(null));
      }
      if(ok) {
        // Each shift makes room for the next flag, so module ends as 16, execute 8, fast 4, UI 2
        // and reset 1; for example "rx" gives 1 + 2 + 8 = 11, since UI stays set unless 'u' is
        // given.
        byte TillParams = 0;
        TillParams <<= 1;
        TillParams = module ? ++TillParams : TillParams;
        TillParams <<= 1;
        TillParams = execute ? ++TillParams : TillParams;
        TillParams <<= 1;
        TillParams = fast ? ++TillParams : TillParams;
        TillParams <<= 1;
        TillParams = UI ? ++TillParams : TillParams;
        TillParams <<= 1;
        TillParams = reset ? ++TillParams : TillParams;
        string TillArguments = "\"" + FilePath + "\"";
        // Only 'u' on its own yields 0, and then the launcher gets just the path.
        if(TillParams > 0)
          TillArguments += string.Format(" {0}", TillParams);
        // Output is redirected and no window is created, so the launcher's text reaches this
        // console only through the messages below.
        ProcessStartInfo LauncherInfo =
        new ProcessStartInfo {
          FileName = "TillLauncher.exe",
          Arguments = TillArguments,
          UseShellExecute = false,
          CreateNoWindow = true,
          RedirectStandardOutput = true,
          RedirectStandardError = true
        };
        Process LauncherProcess = new Process() { StartInfo = LauncherInfo } ;
        bool ExecResult = false;
        string ExecMessage = "";
        try {
          if((ExecResult = LauncherProcess.Start())) {
            string ResOut;
            // Stderr is read only when stdout is empty, so at most one of them is shown; it is read
            // alongside, so a launcher that fills its pipe does not block.
            var ErrRead = LauncherProcess.StandardError.ReadToEndAsync();
            if(!string.IsNullOrEmpty(ResOut = LauncherProcess.StandardOutput.ReadToEnd()))
              ExecMessage = ResOut;
            else {
              string ResErr;
              if(!string.IsNullOrEmpty(ResErr = ErrRead.Result))
                ExecMessage = ResErr;
              else
              if(LauncherProcess.WaitForExit(int.MaxValue) && LauncherProcess.ExitCode != 0)
                ExecMessage = LauncherProcess.ExitCode.ToString();
            }
          }
        }
        catch(Exception ex) {
          ExecMessage = ex.Message;
        }
        finally {
          // This waits in the finally block, so ExitCode can be read even after an exception.
          if(ExecResult)
            LauncherProcess.WaitForExit();
          // ExecResult is false when Start failed or threw, so those cases report 255 and fall to
          // the default message.
          ExitCode = ExecResult ? LauncherProcess.ExitCode : 255;
          if(ExitCode > 0) {
            string ErrMsg;
            switch(ExitCode) {
              case 1:
                ErrMsg = "Arguments error!";
                break;
              case 2:
                ErrMsg = "File not found!";
                break;
              case 3:
                ErrMsg = "Incorrect file type, use Till file for these options!";
                break;
              case 4://error in Till program
                // The error file is looked up by base name in the working directory, not next to
                // FilePath: "dir/prog.till" leads to "prog.tillerror".
                string fileName = Path.GetFileNameWithoutExtension(FilePath);
                string tillerrorfile = fileName + ".tillerror";
                FileInfo fi = new FileInfo(tillerrorfile);
                if(fi != null && fi.Exists) {
                  ErrMsg = "\nWhile compiling the program, an error occurred:\n\n";
                  ErrMsg += File.ReadAllText(tillerrorfile);
                }
                else
                  ErrMsg = "Unspecified error!\n\nCheck if there is an existing running Till processes\nconcurrently, and close them.";
                break;
              case 5://error in Till program
                ErrMsg = "Code error!\nTry running the program in foreground mode ('u').";
                break;
              default:
                ErrMsg = "Unspecified error!\n\n" + ExecMessage;
                break;
            }
            Console.WriteLine(usagemsg(ErrMsg));
          }
          else
            Console.WriteLine(ExecMessage);
        }
      }
      Environment.Exit(ExitCode);
    }//Main
    
    /// <summary>
    /// Builds the usage text, with a non-empty errmsg placed above it, and Replace indents every
    /// line, the error text included, by two spaces.
    /// </summary>
    static string usagemsg(string errmsg) {
      return ("\n\nTill Command Line Utility\n-------------------------\n\n" +
        (!string.IsNullOrEmpty(errmsg) ? errmsg + "\n\n\n" : "")
        + "Usage: till FILEPATH [r][u][f][x][m]\n\n  FILEPATH     full or relative path or file name of Till program to be\n               run in the background by Till System\n\n  r            reset application state\n  u            run in user-interface\n  f            fast execution (run in the background)\n  x            create executable program\n  m            create global module\n\n").Replace("\n", "\n  ");
    }
  }//class
}
