using System.IO;
using System.Linq;
using till.runtime;
using Xunit;

namespace till.tests
{
    public class ParserTests
    {
        [Fact]
        public void StructuresEachKindOfStatement()
        {
            var result = Runtime.Compile(string.Join("\n",
                "a 6", "b a * 7 + 1", "s 'hello  big world'", "xs [1, 2, 3]", "m { k 'v', n 2 }",
                "a > 5 ?", "    out 'big'", "\\", "    out 'small'", "^",
                "i 3 ~", "    out i", "^", "out sq 4", "sq x :", "    x * x"));
            Assert.True(result.Compiled, result.Error);
            Assert.Equal(new[] { "VariableReference", "VariableReference", "VariableReference", "FunctionDeclaration",
                "BlockNode", "IfStatement", "VariableAssignment", "FunctionCall" },
                SymbolTable.Executor.Items.Select(item => item.GetType().Name));
            var branch = (IfStatement)SymbolTable.Executor.Items[5];
            Assert.Single(branch.ThenOperand.Items);
            Assert.Single(branch.ElseOperand.Items);
            Assert.IsType<Scope>(((FunctionCall)SymbolTable.Executor.Items[7]).Arguments[0]);
            Assert.IsType<Assignment>(Assert.Single(SymbolTable.Executor.Scopes["sq"].Slot.Items));
            Assert.Contains("s 'hello  big world'", ScriptHost.BuildCompiledText());
        }

        [Fact]
        public void IncludesAModuleFile()
        {
            string folder = Programs.TempDir();
            File.WriteAllText(Path.Combine(folder, "lib.till"), "#mod lib2\ntwice v :\n    v * 2\n");
            File.WriteAllText(Path.Combine(folder, "lib2.till"), "#mod lib\nthrice v :\n    v * 3\n");
            var result = Runtime.Compile("#mod lib\nout twice 21", "main", folder);
            Assert.True(result.Compiled, result.Error);
            Assert.Contains("twice", SymbolTable.Executor.Scopes.Keys);
            Assert.Contains("thrice", SymbolTable.Executor.Scopes.Keys);
            Assert.IsType<Scope>(((FunctionCall)SymbolTable.Executor.Items.Single()).Arguments[0]);
        }

        [Theory]
        [InlineData("x 1\n^", "inappropriate multi-line statement composition or ending!")]
        [InlineData("x 'abc", "missing or incorrect quote in line:\n\nx 'abc")]
        [InlineData("out 1\nf a :\n    a\nf b :\n    b", "duplicate function in the application!\n\nfunction: f")]
        [InlineData("#mod nothere\nout 1", "module not found!")]
        public void ReportsErrorsInTheErrorFile(string source, string message)
        {
            var result = Runtime.Compile(source, "bad");
            Assert.False(result.Compiled);
            Assert.Contains(message, result.Error.Replace("\r\n", "\n"));
            Assert.Contains(message, File.ReadAllText(Path.Combine(result.Folder, "bad.tillerror")).Replace("\r\n", "\n"));
        }
    }
}
