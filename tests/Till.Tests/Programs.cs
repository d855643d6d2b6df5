using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace till.tests
{
    /// <summary>Starts the built programs with Mono, as a user runs them.</summary>
    static class Programs
    {
        public static readonly string BuildDir = FindBuildDir();

        static string FindBuildDir()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Till.sln")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "build");
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "till-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A new folder that holds the file NAME with the text SOURCE.</summary>
        public static string Folder(string name, string source)
        {
            string folder = TempDir();
            File.WriteAllText(Path.Combine(folder, name), source);
            return folder;
        }

        /// <summary>Runs till with the arguments in FOLDER, with HOME as the user's home.</summary>
        public static (int Code, string Out) Till(string args, string folder, string home) =>
            Run("till.exe", args, folder, new Dictionary<string, string> { ["HOME"] = home, ["XDG_CONFIG_HOME"] = Path.Combine(home, ".config") });

        /// <summary>Runs build/EXE with the arguments; returns the exit code and standard output.</summary>
        public static (int Code, string Out) Run(string exe, string args, string workDir = null, IDictionary<string, string> env = null, int timeoutMs = 120000)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(BuildDir, exe) + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                WorkingDirectory = workDir ?? TempDir()
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // till.exe starts TillLauncher.exe by bare name, which Mono finds on PATH
            info.EnvironmentVariables["PATH"] = BuildDir + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            if (env != null)
                foreach (var pair in env)
                    info.EnvironmentVariables[pair.Key] = pair.Value;
            using (var process = Process.Start(info))
            {
                var stderr = process.StandardError.ReadToEndAsync();
                var stdout = process.StandardOutput.ReadToEndAsync();
                if (!process.WaitForExit(timeoutMs))
                {
                    process.Kill();
                    throw new TimeoutException(exe + " " + args + " did not end");
                }
                return (process.ExitCode, stdout.Result + stderr.Result);
            }
        }
    }
}
