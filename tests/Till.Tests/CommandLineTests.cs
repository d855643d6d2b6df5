using System.Collections.Generic;
using System.IO;
using Xunit;

namespace till.tests
{
    public class CommandLineTests
    {
        [Fact]
        public void TillWithoutArgumentsPrintsUsage()
        {
            var (code, output) = Programs.Run("till.exe", "");
            Assert.Equal(0, code);
            Assert.Contains("Usage: till FILEPATH [r][u][f][x][m]", output);
            Assert.DoesNotContain("error", output);
        }

        [Theory]
        [InlineData("p.till rr", "Arguments error!")]
        [InlineData("p.till r u r", "Arguments error!")]
        [InlineData("p.till fu", "Cannot use options 'f' and 'u' together")]
        [InlineData("p.till q", "Arguments error!")]
        public void TillRejectsBadOptions(string args, string message)
        {
            var (code, output) = Programs.Run("till.exe", args);
            Assert.Equal(0, code);
            Assert.Contains(message, output);
            Assert.Contains("Usage: till FILEPATH", output);
        }

        [Fact]
        public void TillEnvCreatesFoldersCopiesFilesAndWritesLog()
        {
            string home = Programs.TempDir(), inst = Programs.TempDir();
            File.WriteAllText(Path.Combine(inst, "TillRuntime.dll"), "runtime");
            File.WriteAllText(Path.Combine(inst, "Newtonsoft.Json.dll"), "json");
            string userDir = home.Replace('/', '\\') + "\\x";
            var (code, output) = Programs.Run("tillEnv.exe", "\"" + inst + "#" + userDir + "\"", home,
                new Dictionary<string, string> { ["HOME"] = home, ["XDG_CONFIG_HOME"] = Path.Combine(home, ".config") });
            Assert.Equal(0, code);
            string till = Path.Combine(home, ".config", "till");
            foreach (string dir in new[] { "storage", "compile", "analyse/p", "analyse/e", "analyse/n" })
                Assert.True(Directory.Exists(Path.Combine(till, dir)), dir);
            string dotTill = Path.Combine(home, ".till");
            Assert.Equal("runtime", File.ReadAllText(Path.Combine(dotTill, "TillRuntime.dll")));
            Assert.Equal("json", File.ReadAllText(Path.Combine(dotTill, "Newtonsoft.Json.dll")));
            Assert.False(File.Exists(Path.Combine(dotTill, "gmod.exe")));
            string log = File.ReadAllText(Path.Combine(dotTill, "install.log"));
            Assert.Contains("installation directory: " + inst, log);
            Assert.Contains("environment directories were created successfully", log);
            Assert.Contains("install.log", output);
        }
    }
}
