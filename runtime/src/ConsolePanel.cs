/*
 * Implements a console panel fed by polling. Other code sets the static InputRequested or
 * ExecutionRequested flags together with ProcessState or NetworkState flags, and Windows Forms
 * timers pick those up on the UI thread. Every 50 ms inputTimer dispatches one request to write,
 * clear or prompt. A prompt makes the editor editable and starts promptTimer, which waits for
 * Enter and hands the typed text back through ProcessState string 21 and flag 22. Every 40 ms
 * networkTimer runs Executor when NetworkState flag 0 is set.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

namespace till.runtime
{
    public class ConsolePanel : RoundedTextPanel
    {
        private delegate void ConsoleClearHandler();
        public delegate void ConsoleWriteHandler(string text, bool newLine);
        public delegate void ConsoleExecuteHandler();
        private delegate void ConsolePromptHandler();
        readonly Timer inputTimer, networkTimer, promptTimer;
        public bool HasError;
        /// <summary>
        /// Static, so shared by all instances; whichever panel's timer ticks first consumes the
        /// request.
        /// </summary>
        public static bool InputRequested, ExecutionRequested;
        /// <summary>
        /// Offset in Content where the user's typed input begins, just after the "&gt; " marker.
        /// </summary>
        public int PromptStart;
        public ConsolePanel.ConsoleWriteHandler Writer;
        readonly ConsolePanel.ConsolePromptHandler promptHandler;
        readonly ConsolePanel.ConsoleClearHandler clearHandler;
        public ConsolePanel.ConsoleExecuteHandler Executor;
        private int lineCount = 0;
        private bool autoScroll = false;

        public ConsolePanel(int x, int y, int width, int height) : base(x, y, width, height, AppSettings.PureWhite)
        {
            Editor.Font = AppSettings.MonoFont;
            Writer = WriteOutput;

            Executor = EndSession;

            // Writes the marker first, so PromptStart, read from the caret placed at the end of
            // the text, falls after it.
            promptHandler = delegate
            {
                Writer("> ", false);
                Editor.SelectionStart = Content.Length;
                Editor.SelectionColor = Color.MidnightBlue;
                PromptStart = Editor.SelectionStart;
                Editor.ReadOnly = false;
                Editor.Focus();
                promptTimer.Start();
            };

            clearHandler = delegate
            {
                Editor.ResetText();
                autoScroll = false;
                lineCount = 0;
                ProcessState.ClearFlag(12);
            };

            inputTimer = new Timer() { Interval = 50 };
            inputTimer.Tick += (object s, EventArgs e) =>
            {
                // The request is cleared before dispatch. The else-if chain then handles only one
                // kind per request, preferring a write over a clear and a clear over a prompt.
                if (!InputRequested) return;
                InputRequested = false;

                if (ProcessState.GetFlag(10))
                    Writer(ProcessState.GetString(11), true);
                else if (ProcessState.GetFlag(12))
                    clearHandler();
                else if (ProcessState.GetFlag(20))
                    promptHandler();
            };

            networkTimer = new Timer() { Interval = 40 };
            networkTimer.Tick += (object s, EventArgs e) =>
            {
                if (!ExecutionRequested) return;
                ExecutionRequested = false;

                if (NetworkState.GetFlag(0))
                    Executor();
            };

            promptTimer = new Timer() { Interval = 50 };
            promptTimer.Tick += (object s, EventArgs e) =>
            {
                // Keeps polling until Enter has put a newline at the end of the text.
                if (!Content.EndsWith("\n")) return;
                promptTimer.Stop();
                Editor.SelectionStart = Content.Length;
                Editor.SelectionColor = Color.DarkGreen;

                // Takes the text between PromptStart and the final newline: with Content "> abc\n"
                // and PromptStart 2, the length is 6 - 2 - 1 = 3, giving "abc".
                ProcessState.SetString(21, Content.Substring(PromptStart, Content.Length - PromptStart - 1));
                ProcessState.MarkFirstFlag(22);

                ProcessState.ClearFlag(20);
            };
        }

        public void ResetState()
        {
            if (till.runtime.ScriptHost.ConsoleEnabled)
            {
                inputTimer.Stop();
                promptTimer.Stop();
                autoScroll = false;
                lineCount = 0;
            }

            if (till.runtime.ScriptHost.NetworkEnabled)
                networkTimer.Stop();
        }

        public void StartSession()
        {
            ClearText();
            ResetState();
            // Stays true until EndSession, which picks RunErrorMessage while it is true and
            // CompileErrorMessage otherwise, then clears it.
            HasError = true;

            if (till.runtime.ScriptHost.ConsoleEnabled)
                inputTimer.Start();

            if (till.runtime.ScriptHost.NetworkEnabled)
                networkTimer.Start();
        }

        public void PauseInput()
        {
            Editor.ReadOnly = true;

            if (till.runtime.ScriptHost.ConsoleEnabled)
                inputTimer.Stop();

            if (till.runtime.ScriptHost.NetworkEnabled)
                networkTimer.Stop();
        }

        public void ResumeInput()
        {
            // Editing is re-enabled only while a prompt (flag 20) is still waiting for input.
            Editor.ReadOnly = !ProcessState.GetFlag(20);
            if (!Editor.ReadOnly)
                Editor.Focus();

            if (till.runtime.ScriptHost.ConsoleEnabled)
                inputTimer.Start();

            if (till.runtime.ScriptHost.NetworkEnabled)
                networkTimer.Start();
        }

        public void LockInput()
        {
            Editor.ReadOnly = true;

            if (till.runtime.ScriptHost.ConsoleEnabled)
                inputTimer.Stop();

            if (till.runtime.ScriptHost.NetworkEnabled)
                promptTimer.Stop();
        }

        public void WriteOutput(string text, bool newLine)
        {
            text += newLine ? Environment.NewLine : "";

            // Counts written lines only until more than 20 are reached. After that, every write
            // scrolls to the end until a clear or ResetState turns this off. A write of "x" with
            // newLine adds 2, because splitting on '\n' leaves an empty last piece.
            if (!autoScroll)
            {
                lineCount += text.Split('\n').GetLength(0);
                if (lineCount > 20) autoScroll = true;
            }

            Editor.AppendText(text);
            if (autoScroll)
            {
                Editor.Select(Editor.TextLength - 1, 1);
                Editor.ScrollToCaret();
            }

            // Clears flag 10 to signal that the pending write has been done.
            ProcessState.ClearFlag(10);
        }

        public void EndSession()
        {
            ResetState();

            // The banner is written only when ScriptHost.Title has text. The leading newline is
            // added only when the console already has content.
            if (StringHelper.HasText(ScriptHost.Title))
            {
                var now = DateTime.Now;
                bool hasContent = StringHelper.HasText(Content);
                string timestamp = now.ToLongDateString() + "\n" + now.ToLongTimeString();
                string separator = hasContent ? "\n" : "";

                string message = separator +
                    AppConstants.BannerHeader +
                    timestamp +
                    (HasError ? AppConstants.RunErrorMessage : AppConstants.CompileErrorMessage) +
                    till.runtime.ScriptHost.Title;

                Editor.SelectionStart = Content.Length;
                Editor.SelectionFont = AppSettings.SymbolFontXSBold;
                Editor.SelectionColor = HasError ? AppSettings.MaroonAlt : AppSettings.Maroon;

                Writer(message, true);
            }

            HasError = false;
            Editor.ReadOnly = true;
            AppSettings.MeasureBox.Focus();
        }
    }
}
