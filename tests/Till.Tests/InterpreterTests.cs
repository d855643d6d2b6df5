using System.IO;
using till.runtime;
using Xunit;

namespace till.tests
{
    public class InterpreterTests
    {
        static void AssertOut(string source, params string[] lines)
        {
            var result = Runtime.Run(source);
            Assert.True(result.Compiled, result.Error);
            Assert.Equal("", result.Error);
            Assert.Equal(string.Join("\n", lines) + "\n", result.Out);
        }

        [Fact]
        public void Arithmetic() => AssertOut(string.Join("\n",
            "out 7 + 5", "out 7 / 2", "out 6 / 3", "out 2 + 3 * 4", "out 2147483647 + 1",
            "out 123456789012345678901234567890 * 2", "out -65536 * 65536", "out 0.5 + 0.25", "n 10", "n ++ 5", "out n",
            "y (n) * 2", "out y", "m 8", "k 2", "out (m + k) * 4", "out (m - k) / 3 + 1", "out math.max (k + 7) m",
            "out number.of '1.25E+1'", "out null number.of 'HE+LLO'", "p -65536", "p ** 65536", "out p"),
            "12", "3.5", "2", "14", "2147483648", "246913578024691357802469135780", "-4294967296", "0.75", "15", "30",
            "40", "3", "9", "12.5", "true", "-4294967296");

        [Fact]
        public void StringBuiltins() => AssertOut(string.Join("\n",
            "s 'Hello World'", "out string.upper s", "out len s", "out string.replace s 'World' 'Till'",
            "out string.section s 6 5", "out string.index s 'o'", "out string.split 'a,b,c' ','", "out 'n=' + 5",
            "out string.split 'a::b' '::'"),
            "HELLO WORLD", "11", "Hello Till", "World", "4", "[ 'a', 'b', 'c' ]", "n=5", "[ 'a', 'b' ]");

        [Fact]
        public void ListAppendIndexAndRemove() => AssertOut(string.Join("\n",
            "nums [10, 20, 30]", "nums -> 40", "out nums 3", "nums 1 25", "first nums ◄", "out first",
            "nums 0 ◄", "out nums", "out len nums", "nums->50", "last nums<-", "out last", "nums<-", "out nums"),
            "40", "10", "[ 30, 40 ]", "2", "30", "[ 50 ]");

        [Fact]
        public void MapMembers() => AssertOut(string.Join("\n",
            "person { name 'Ann', age 41 }", "out person.name", "person 'age' 42", "out person.age",
            "person -> 'city' 'Oslo'", "out person 'city'", "out len person",
            "i 2 ~", "    a b { x 1, y 2 }", "^", "out 'filled twice'"),
            "Ann", "42", "Oslo", "3", "filled twice");

        [Fact]
        public void BranchesLoopsAndFunctions() => AssertOut(string.Join("\n",
            "x 7", "x < 5 ?", "    out 'lt'", "\\", "    out 'ge'", "^",
            "total 0", "i 5 ~", "    total ++ i", "^", "out total",
            "nums [3, 8, 1]", "nums n ~", "    n > 5 ?", "        %", "    ^", "    out n", "^",
            "k 4 ~", "    k = 2 ? %~", "    out 'k' + k", "^",
            "j 3 ~", "    j = 1 ?", "        ⇧", "    ^", "    out 'j' + j", "^",
            "out absval -4", "out absval 3", "down (2)",
            "absval v :", "    v < 0 ?", "        %% 0 - v", "    ^", "    %% v",
            "down n :", "    n > 0 ?", "        out n", "        down (n - 1)", "    ^"),
            "ge", "10", "3", "k0", "k1", "k3", "j0", "j2", "4", "3", "2", "1");

        [Fact]
        public void ComparesNumbersTextAndTruth() => AssertOut(string.Join("\n",
            "a 'abc'", "e ''", "a < 'abd' ? out 'y' \\ out 'n'", "a = 'abc' ? out 'y' \\ out 'n'",
            "2 >= 2 ? out 'y' \\ out 'n'", "1.5 > 1 ? out 'y' \\ out 'n'", "3 <= 2 ? out 'y' \\ out 'n'",
            "e ? out 'y' \\ out 'n'", "a ? out 'y' \\ out 'n'"),
            "y", "y", "y", "y", "n", "n", "y");

        [Fact]
        public void DivisionByZeroEndsTheRunWithItsMessage()
        {
            var result = Runtime.Run("out 'before'\nz 0\nout 10 / z\nout 'after'", "divide");
            Assert.Equal("before\n", result.Out);
            Assert.Contains("division by zero!", result.Error);
            Assert.Contains("division by zero!", File.ReadAllText(Path.Combine(result.Folder, "divide.tillerror")));
        }
    }
}
