/*
 * Base and helper types for script modules that read their settings from positional Arguments
 * items and write their outputs back into them. ProcessRunner starts an external program from a
 * file name and an argument scalar or list, can capture its output, and records the exit code into
 * an argument. ValueHolder reads and writes two string slots. SequenceNode and CallNode resolve
 * through ComponentRegistry, and ValueTypes holds byte type codes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;

namespace till.runtime {
    /// <summary>
    /// Each subclass reads Arguments by position, so their order fixes what each slot means for
    /// that module.
    /// </summary>
    internal class ModuleBase : Item {
        internal string Tag = null;
        internal List<Item> Arguments = new List<Item>();
        internal virtual void Initialize() { }
    }
    internal class SequenceNode : Expression {
        internal List<Item> Items;
        internal ModuleBase Target = null;
        internal bool IsEmpty = true;
        internal override Item ResolveSelf() { return ComponentRegistry.ExecuteInvocation(this); }
    }
    internal class CallNode : Expression { // subroutine blok
        internal string MethodName;
        internal List<Item> Arguments;
        internal ModuleBase Target = null;
        internal override Item ResolveSelf() { return ComponentRegistry.InvokeMethod(Target, MethodName, Arguments); }
    }
    /// <summary>
    /// Arguments[0] is the file name, Arguments[1] a scalar or list of arguments, and Arguments[2]
    /// a scalar that receives the exit code.
    /// </summary>
    internal class ProcessRunner : ModuleBase { // process
        private readonly Process process = new Process();
        private string FileName { get { return ItemChecks.ItemToText(Arguments[0]); } }
        private string ArgumentText {
            get {
                // A scalar becomes one quoted argument and a group becomes one quoted argument per
                // scalar child. Anything else gives null.
                switch(Arguments[1]) {
                    case Scalar scalar: return Quote(ScalarFactory.ScalarToText(scalar));
                    case GroupItem group: return FormatArguments(group);
                }
                return null;
            }
        }
        internal int ExitCode { get { return ItemChecks.ItemToInt(Arguments[2]); } set { ScalarFactory.SetIntValue(Arguments[2] as Scalar, value, true); } }
        internal bool StartProcess() {
            // The same Process and StartInfo are reused, so redirect settings left by ReadOutput
            // still apply here.
            var startInfo = process.StartInfo;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.FileName = FileName;
            startInfo.Arguments = ArgumentText;

            bool started;
            try {
                // Start the process with the info we specified.
                if(started = process.Start()) {
                    // Start does not wait, so the exit code is written only when the process has
                    // already ended by the time of this check.
                    if(process.HasExited)
                        ExitCode = process.ExitCode;
                }
            }
            catch(Exception ex) {
                throw new Exception("process.execute error\n‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾\n" + ex.Message);
            }
            return started;
        }
        internal string ReadOutput() {
            var startInfo = process.StartInfo;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.StandardOutputEncoding = Encoding.UTF8;
            startInfo.StandardErrorEncoding = Encoding.UTF8;
            startInfo.FileName = FileName;
            startInfo.Arguments = ArgumentText;
            var output = "";

            try {
                // Start the process with the info we specified.
                if(process.Start()) {
                    var text = "";
                    // Stderr is read alongside, so a child that fills its pipe does not block.
                    var errors = process.StandardError.ReadToEndAsync();
                    // Standard output wins when it has any text. Standard error is used only when
                    // output is empty.
                    if(StringHelper.HasText(text = process.StandardOutput.ReadToEnd()))
                        output = text;
                    else if(StringHelper.HasText(text = errors.Result))
                        output = text;
                    // Waiting after both pipes have been read lets the exit code be recorded.
                    process.WaitForExit();
                    if(process.HasExited)
                        ExitCode = process.ExitCode;
                }
            }
            catch(Exception ex) {
                throw new Exception("process.run error\n‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾\n" + ex.Message);
            }
            return output;
        }
        internal void Stop() {
            try {
                // HasExited throws when no process was ever started, and that error is rethrown
                // with the stop heading.
                if(process.HasExited)
                    return;
                process.Kill();
            }
            catch(Exception ex) {
                throw new Exception("process.stop error\n‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾\n" + ex.Message);
            }
        }
        /// <summary>
        /// Non-scalar children are skipped. For children a and x y, the result is "a" "x y".
        /// </summary>
        private string FormatArguments(GroupItem group) {
            var arguments = "";
            group.Children.ForEach(child => {
                if(!(child is Scalar scalar)) return;
                arguments += Quote(ScalarFactory.ScalarToText(scalar)) + " ";
            });
            return arguments.TrimEnd();
        }
        /// <summary>
        /// Embedded double quotes are escaped with a backslash, backslashes before a quote or at the
        /// end are doubled, and null becomes an empty quoted argument. For example, a"b becomes
        /// "a\"b" and a\ becomes "a\\".
        /// </summary>
        private static string Quote(string text) {
            return "\"" + Regex.Replace(Regex.Replace(text ?? "", @"(\\*)""", @"$1$1\"""), @"(\\+)$", "$1$1") + "\"";
        }
    }
    /// <summary>
    /// Arguments[0] holds the text and Arguments[1] the label. SetValue and Label share slot 1, so
    /// each overwrites the other.
    /// </summary>
    internal class ValueHolder : ModuleBase {
        internal void SetDefault() { ScalarFactory.SetStringValue(Arguments[0] as Scalar, "X"); }
        internal void SetText(string text) { ScalarFactory.SetStringValue(Arguments[0] as Scalar, text); }
        internal void SetValue(Item value) { ScalarFactory.SetStringValue(Arguments[1] as Scalar, ValueFormatter.DescribeNested(value)); }
        internal string GetText() { return Text; }
        private string Text { get { return ScalarFactory.ScalarToText(Arguments[0] as Scalar); } }
        internal string Label { get { return ScalarFactory.ScalarToText(Arguments[1] as Scalar); } set { ScalarFactory.SetStringValue(Arguments[1] as Scalar, value); } }
    }
    /// <summary>
    /// The codes come in spaced groups, 0 to 2, 10 to 12, 20 to 22 and 30 to 31, and each fits in a
    /// byte.
    /// </summary>
    public class ValueTypes {
        public const byte Null = 0;
        public const byte Boolean = 1;
        public const byte Integer = 2;
        public const byte Text = 10;
        public const byte Decimal = 11;
        public const byte Float = 12;
        public const byte Array = 20;
        public const byte Object = 21;
        public const byte Unknown = 22;
        public const byte Date = 30;
        public const byte Guid = 31;
    }
}
