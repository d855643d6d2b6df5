using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace till.tests
{
    /// <summary>The modules and built-ins that reach outside, in programs run by till.</summary>
    public class ModuleTests
    {
        readonly string home = Programs.TempDir();

        string Run(string source, string folder = null)
        {
            folder = folder ?? Programs.TempDir();
            File.WriteAllText(Path.Combine(folder, "prog.till"), source);
            var (code, output) = Programs.Till("prog.till", folder, home);
            Assert.Equal(0, code);
            return output.Replace("\r", "").TrimEnd('\n');
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void StorageKeepsAValueForTheNextRun()
        {
            string folder = Programs.TempDir(), source = string.Join("\n",
                "n 1", "storage.exists 'counter' ?", "    n storage.get 'counter'", "    n ++ 1", "^",
                "storage.set 'counter' n", "out storage.get 'counter'");
            Assert.Equal("1", Run(source, folder));
            Assert.Equal("2", Run(source, folder));
            Assert.Equal("false", Run("storage.unset 'counter'\nout storage.exists 'counter'", folder));
            // an empty store file, as an interrupted write leaves it, counts as an empty store
            File.WriteAllText(Assert.Single(Directory.GetFiles(Path.Combine(home, ".config", "till", "storage"))), "");
            Assert.Equal("1", Run(source, folder));
        }

        [Fact]
        public void FilesAreWrittenAppendedListedAndRead()
        {
            string folder = Programs.TempDir();
            Assert.Equal("one\ntwo\n2\n.txt\ntrue\nfalse\ndata/a.txt", Run(string.Join("\n",
                "io.write 'data/'", "io.write 'data/a.txt' 'one'", "io.append 'data/a.txt' newline + 'two'",
                "io.copy 'data/a.txt' 'data/b.txt'", "out io.read 'data/b.txt'", "files io.files 'data/'", "out len files",
                "out io.ext 'data/a.txt'", "out io.delete 'data/b.txt'", "out io.exists 'data/b.txt'",
                "p 'data/a.txt'", "info io.info p", "out p"), folder));
            Assert.Equal("one\r\ntwo", File.ReadAllText(Path.Combine(folder, "data", "a.txt")));
        }

        [Fact]
        public void ReadingAMissingFileEndsTheRunWithItsError()
        {
            string folder = Programs.TempDir();
            Assert.Equal("before", Run("out 'before'\nout io.read 'missing.txt'\nout 'after'", folder));
            Assert.Contains("read error", File.ReadAllText(Path.Combine(folder, "prog.tillerror")));
        }

        [Fact]
        public void ProcessRunReturnsTheOutputAndExitCode() => Assert.Equal("hi\n\n3\nend\n\na\\", Run(string.Join("\n",
            "commands ['-c', 'echo hi; exit 3']", "p process 'sh' commands", "out p.run", "out p.exitcode",
            // much on stderr before stdout closes, and an argument that ends with a backslash
            "loud ['-c', 'yes x | head -c 200000 >&2; echo end']", "l process 'sh' loud", "out l.run",
            "dir ['-c', 'echo $0', 'a\\']", "d process 'sh' dir", "out d.run")));

        [Fact]
        public void ClientTalksToAServerInTheSameProgram()
        {
            int port = FreePort();
            Assert.Equal("true\ntrue\n{\n  ok: true\n  text: 'PONG'\n  data: [ 80, 79, 78, 71 ]\n}\nPONG\nPING\ntrue\ntrue", Run(string.Join("\n",
                "srv netserver '127.0.0.1' " + port, "reqbytes [80, 73, 78, 71]", "respbytes [80, 79, 78, 71]",
                "srv.addcommand reqbytes respbytes", "srv.addcommand respbytes reqbytes", "srv.start", "out srv.started",
                "cli netclient '127.0.0.1' " + port, "cli.connect", "out cli.connected", "out cli.sendtext 'PING'",
                "r {}", "r cli.sendtext 'PING'", "out r 'text'", "r cli.sendtext 'PONG'", "out r 'text'",
                "cli.disconnect", "cli.connect", "out null cli.neterror", "out cli.connected")));
        }

        [Fact]
        public void ConnectingToAClosedPortLeavesTheMessageInNeterror()
        {
            string[] lines = Run(string.Join("\n",
                "cli netclient '127.0.0.1' " + FreePort(), "cli.connect", "out cli.connected", "out null cli.neterror",
                "r {}", "r cli.sendtext 'PING'", "out r 'ok'")).Split('\n');
            Assert.Equal(new[] { "false", "false", "false" }, lines);
        }

        [Fact]
        public void DebugDirectivesWriteTheDebugLog()
        {
            string folder = Programs.TempDir();
            Directory.CreateDirectory(Path.Combine(folder, "logs"));
            Run(string.Join("\n", "a 8", "@ 'a is ' + a", "@k 'answer' 42", "@k a", "@time 'tag'",
                "@logdir 'logs'", "@logname 'other'", "@ 'moved'"), folder);
            string log = File.ReadAllText(Path.Combine(folder, "prog.tilldebug"));
            Assert.Contains("a is 8\nanswer: 42\na: 8\n[", log);
            Assert.Contains("] - tag", log);
            Assert.EndsWith("] - tag\nmoved\n", File.ReadAllText(Path.Combine(folder, "logs", "other.tilldebug")));
        }
    }
}
