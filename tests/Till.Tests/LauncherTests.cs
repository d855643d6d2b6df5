using System.IO;
using Xunit;

namespace till.tests
{
    /// <summary>till and TillLauncher as a user runs them, each in a home folder of its own.</summary>
    public class LauncherTests
    {
        readonly string home = Programs.TempDir();

        (int Code, string Out) Till(string args, string folder) => Programs.Till(args, folder, home);

        static string Program(string name, string source) => Programs.Folder(name, source);

        [Theory]
        [InlineData("")]
        [InlineData(" f")]
        public void RunsAProgramInTheBackground(string option)
        {
            string folder = Program("hello.till", "name 'Till'\nout 'Hello, ' + name\nout 6 * 7\n");
            var (code, output) = Till("hello.till" + option, folder);
            Assert.Equal(0, code);
            Assert.Equal("Hello, Till\n42\n", output.Replace("\r", "").TrimEnd('\n') + "\n");
        }

        [Fact]
        public void AProgramWithoutOutputPrintsNothing()
        {
            var (code, output) = Till("quiet.till", Program("quiet.till", "f n :\n    n\n"));
            Assert.Equal(0, code);
            // Mono's WinForms takes XSetLocaleModifiers' pointer result as a bool and, in about one
            // run in ten, writes this line to the launcher's stderr, which till shows as its output.
            Assert.Equal("", output.Replace("Could not set X locale modifiers", "").Trim());
        }

        [Fact]
        public void ReportsWhatKeepsAProgramFromRunning()
        {
            string folder = Program("notes.txt", "text");
            File.WriteAllText(Path.Combine(folder, "bad.till"), "x 1\n^\n");
            var missing = Till("missing.till", folder);
            Assert.Equal(2, missing.Code);
            Assert.Contains("File not found!", missing.Out);
            Assert.Equal(3, Till("notes.txt", folder).Code);
            var run = Till("bad.till", folder);
            Assert.Equal(5, run.Code);
            Assert.Contains("Code error!", run.Out);
            var module = Till("bad.till m", folder);
            Assert.Equal(4, module.Code);
            Assert.Contains("inappropriate multi-line statement composition or ending!", module.Out);
        }

        [Fact]
        public void ModuleOptionMakesAModuleEveryProgramCanInclude()
        {
            var (code, _) = Till("mathlib.till m", Program("mathlib.till", "twice v :\n    v * 2\n"));
            Assert.Equal(0, code);
            Assert.True(File.Exists(Path.Combine(home, ".config", "till", "modules", "mathlib.till")));
            var run = Till("main.till", Program("main.till", "#mod mathlib\nout twice 21\n"));
            Assert.Equal("42", run.Out.Trim());
        }

        [Fact]
        public void ResetOptionRestoresTheWindowDefaults()
        {
            string folder = Program("p.till", "out 1\n");
            Assert.Equal(0, Till("p.till r", folder).Code);
            string state = Assert.Single(Directory.GetFiles(Path.Combine(home, ".config", "till", "analyse", "p")));
            File.WriteAllText(state, "6⧗5⧗7");
            Assert.Equal(0, Till("p.till r", folder).Code);
            string[] parts = File.ReadAllText(state).Split('⧗');
            Assert.Equal("1", parts[0]);
            Assert.Equal("6", parts[2]);
        }
    }
}
