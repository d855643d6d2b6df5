using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace till.tests
{
    /// <summary>The mssqldb module against the SQL Server stand-in in stubs/.</summary>
    public class DatabaseTests
    {
        [Fact]
        public void ProgramCreatesInsertsAndReadsBackAndGoesOnAfterABadStatement()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Programs.BuildDir, "SqlServerStandIn.exe") + "\" 127.0.0.1 " + port)
            { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                Assert.StartsWith("listening", server.StandardOutput.ReadLine());
                string folder = Programs.Folder("db.till", string.Join("\n",
                    "db mssqldb 'Server=127.0.0.1," + port + ";User Id=sa;Password=x;Encrypt=false'",
                    "db.connect", "out db.connected",
                    "out db.execute 'CREATE TABLE people (id INT, name NVARCHAR(50))'",
                    "out db.execute 'INSERT INTO people VALUES (1, `Ann`), (2, `Bob`)'",
                    "rows db.all 'SELECT id, name FROM people ORDER BY id'", "out rows",
                    "out db.value 'SELECT COUNT(*) FROM people WHERE id > 1'",
                    "names db.list 'SELECT name FROM people ORDER BY id'", "out names",
                    "names db.list 'SELECT name FROM people ORDER BY id DESC'", "out names",
                    "twice db.all 'SELECT id, id FROM people'",
                    "out db.execute 'SELEC nonsense'", "out null db.sqlerror",
                    "out db.value 'SELECT name FROM people WHERE id = 1'",
                    "db.disconnect", "out db.connected"));
                var (code, output) = Programs.Till("db.till", folder, Programs.TempDir());
                Assert.Equal(0, code);
                Assert.Equal(string.Join("\n", "true", "true", "true",
                    "[ {", "  id: 1", "  name: 'Ann'", "}, {", "  id: 2", "  name: 'Bob'", "} ]",
                    "1", "[ 'Ann', 'Bob' ]", "[ 'Bob', 'Ann' ]", "false", "false", "Ann", "false"), output.Replace("\r", "").Trim());
            }
            finally { server.Kill(); }
        }
    }
}
