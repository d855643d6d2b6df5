/*
 * Compiles and runs Till source inside the test process through ScriptHost's static state, and
 * captures what the program prints. Compile writes the source to a .till file, points the host and
 * working directory at it, does one-time setup, resets, then parses and compiles. Execute
 * redirects Console.Out, starts the program and polls net flag 0 as its end signal. Because all of
 * this is process-wide state, test parallelization is turned off for the assembly.
 */
using System;
using System.IO;
using System.Threading;
using till.runtime;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace till.tests
{
    /// <summary>Runs a Till program in this process as the launcher does in its background mode.</summary>
    static class Runtime
    {
        /// <summary>
        /// Set after the first InitializeAll, so later compiles in the same process skip that call
        /// and only Reset runs each time.
        /// </summary>
        static bool tablesReady;

        public class Result
        {
            public bool Compiled;
            public string Out = "";
            public string Error = "";
            public string Folder;
        }

        /// <summary>Writes NAME.till into FOLDER (a new one by default) and parses and compiles it there.</summary>
        public static Result Compile(string source, string name = "prog", string folder = null)
        {
            folder = folder ?? Programs.TempDir();
            // Makes relative paths used by the program resolve inside the test folder.
            Directory.SetCurrentDirectory(folder);
            string path = Path.Combine(folder, name + ".till");
            File.WriteAllText(path, source);
            ScriptHost.SetScript(new FileInfo(path));
            ScriptHost.ConsoleEnabled = false;
            ScriptHost.NetworkEnabled = true;
            ScriptHost.InitializeMainModule();
            ScriptHost.InitializeConsoleSession();
            if (!tablesReady) ScriptHost.InitializeAll();
            tablesReady = true;
            ScriptHost.Reset();
            var result = new Result { Folder = folder };
            // CompileProgram runs only if parsing succeeded.
            result.Compiled = ScriptHost.ParseSource(source) && ScriptHost.CompileProgram();
            if (result.Compiled) ScriptHost.Initialize();
            result.Error = ScriptHost.Title;
            return result;
        }

        /// <summary>Runs the program loaded now and waits for its end; returns what out wrote.</summary>
        public static string Execute()
        {
            var saved = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                ScriptHost.StopAll();
                ScriptHost.Run();
                // 600 polls of 50 ms give the program about 30 seconds before the assert fails.
                for (int i = 0; i < 600 && !ScriptHost.IsNetFlagSet(0); i++) Thread.Sleep(50);
                Assert.True(ScriptHost.IsNetFlagSet(0), "the program did not end");
            }
            finally { Console.SetOut(saved); }
            // Line endings are normalized so expected strings can use \n on any platform.
            return output.ToString().Replace("\r\n", "\n");
        }

        /// <summary>
        /// When compiling fails, Out stays empty and Error keeps the Title set during compilation.
        /// </summary>
        public static Result Run(string source, string name = "prog", string folder = null)
        {
            var result = Compile(source, name, folder);
            if (result.Compiled)
            {
                result.Out = Execute();
                result.Error = ScriptHost.Title;
            }
            return result;
        }
    }
}
