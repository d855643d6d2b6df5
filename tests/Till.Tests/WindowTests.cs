using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace till.tests
{
    /// <summary>The launcher's window (till PROG u), worked through WindowDriver.</summary>
    public class WindowTests
    {
        readonly string home = Programs.TempDir();
        readonly string folder = Programs.TempDir();

        public WindowTests() => Directory.CreateDirectory(Path.Combine(home, ".config", "till", "compile"));

        sealed class Window : IDisposable
        {
            readonly Process process;

            public Window(string folder, string home, string program)
            {
                var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Programs.BuildDir, "..", "tests", "WindowDriver", "bin", "WindowDriver.exe")
                    + "\" \"" + Path.Combine(Programs.BuildDir, "TillLauncher.exe") + "\" " + program)
                { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = folder };
                info.EnvironmentVariables["HOME"] = home;
                info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                process = Process.Start(info);
            }

            public string Do(string command)
            {
                process.StandardInput.WriteLine(command);
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                    if (line.StartsWith("@@ ")) return line.Substring(3).Replace("\\n", "\n");
                throw new InvalidOperationException("the window ended at: " + command);
            }

            public void Dispose()
            {
                if (!process.HasExited) Do("close");
                if (!process.WaitForExit(20000)) process.Kill();
            }
        }

        Window Open(string source)
        {
            File.WriteAllText(Path.Combine(folder, "prog.till"), source);
            return new Window(folder, home, "prog.till");
        }

        [Fact]
        public void RunsTheProgramWithPrintAndInputInTheConsole()
        {
            using (var window = Open("print 'hi'\ninput name\nprint 'Hello ' + name\n"))
            {
                Assert.Contains("> ", window.Do("waittext console > "));
                window.Do("input Till");
                Assert.Equal("LimeGreen", window.Do("wait LimeGreen"));
                Assert.Equal("hi\n> Till\nHello Till", window.Do("text console").Trim());
                Assert.Contains("input name", window.Do("text editor"));
            }
        }

        [Fact]
        public void ShowsARunErrorInRedUntilReloaded()
        {
            using (var window = Open("print 'before'\nz 0\nprint 10 / z\n"))
            {
                Assert.Equal("Crimson", window.Do("wait Crimson"));
                string console = window.Do("text console");
                Assert.Contains("before", console);
                Assert.Contains("division by zero!", console);
                window.Do("click reload");
                Assert.Equal("20f0f0f0", window.Do("wait 20f0f0f0"));
                // the reload parses and shows the program again, and runs nothing
                for (int i = 0; i < 100 && (console = window.Do("text console").Trim()) != ""; i++) System.Threading.Thread.Sleep(50);
                Assert.Equal("", console);
                // a reload that fails to parse does not keep the next run from running
                window.Do("type x 1\\n^");
                window.Do("click reload");
                window.Do("waittext console inappropriate");
                window.Do("type print 'after'");
                window.Do("click run");
                Assert.Contains("after", window.Do("waittext console after"));
            }
        }

        [Fact]
        public void EditRunSaveExecuteAndPaste()
        {
            string path = Path.Combine(folder, "prog.till");
            using (var window = Open("print 'from file'\n"))
            {
                Assert.Equal("LimeGreen", window.Do("wait LimeGreen"));
                window.Do("click copy");
                window.Do("type print 'typed'");
                window.Do("f5");
                Assert.Contains("typed", window.Do("waittext console typed"));
                window.Do("click save");
                Assert.Contains("print 'typed'", File.ReadAllText(path));
                window.Do("click paste");
                Assert.Contains("print 'from file'", window.Do("text editor"));
                File.WriteAllText(path, "print 'changed on disk'\n");
                window.Do("click edit");
                window.Do("click run");
                Assert.Contains("changed on disk", window.Do("waittext console changed on disk"));
                window.Do("click execute");
                Assert.Contains("print 'changed on disk'", File.ReadAllText(Path.Combine(home, ".config", "till", "modules", "prog.till")));
                window.Do("type ");
                Assert.Equal("ok", window.Do("click copy"));
            }
        }

        [Fact]
        public void KeepsThePositionAndTogglesOfTheWindow()
        {
            string location, edit, keep;
            using (var window = Open("print 1\n"))
            {
                window.Do("wait LimeGreen");
                window.Do("drag 30,20");
                location = window.Do("location");
                window.Do("click edit");
                window.Do("click keep");
                edit = window.Do("on edit");
                keep = window.Do("on keep");
            }
            using (var window = new Window(folder, home, "prog.till"))
            {
                Assert.Equal(location, window.Do("location"));
                Assert.Equal(edit, window.Do("on edit"));
                Assert.Equal(keep, window.Do("on keep"));
            }
        }
    }
}
