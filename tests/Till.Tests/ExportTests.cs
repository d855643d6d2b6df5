using till.runtime;
using Xunit;

namespace till.tests
{
    public class ExportTests
    {
        [Fact]
        public void ExportedProgramLoadsAndRunsTheSame()
        {
            string source = string.Join("\n",
                "n 3", "xs [1, 2]", "xs -> n", "m { a 1, b 'two' }", "m 'a' 5",
                "xs x ~", "    x > 1 ? out 'big ' + x \\ out 'small ' + x", "^",
                "i n ~", "    out sq i", "^", "out m.a", "out len xs",
                "sq v :", "    v * v");
            var first = Runtime.Run(source);
            Assert.True(first.Compiled, first.Error);
            Assert.Equal("small 1\nbig 2\nbig 3\n0\n1\n4\n5\n3\n", first.Out);

            Runtime.Compile(source);
            string json = StateExporter.ExportToJson();
            ScriptHost.Reset();
            ScriptHost.WriteOutput(json);
            Assert.Equal(json, StateExporter.ExportToJson());
            Assert.Equal(first.Out, Runtime.Execute());
        }
    }
}
