using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace till.tests
{
    /// <summary>
    /// Starts TillLauncher.exe's own Main in this process and works its window as a user would,
    /// by the commands read from standard input, one a line; each answer is one line.
    /// </summary>
    static class WindowDriver
    {
        static Form form;

        static void Main(string[] args)
        {
            var launcher = Assembly.LoadFrom(args[0]);
            var window = new Thread(() => launcher.EntryPoint.Invoke(null, new object[] { new[] { args[1] } }));
            window.SetApartmentState(ApartmentState.STA);
            window.Start();
            while (Application.OpenForms.Count == 0) Thread.Sleep(50);
            form = Application.OpenForms[0];
            // the window lays out its controls in timer steps after it is shown
            while (!(bool)form.Invoke((Func<bool>)(() => { try { return Field("runlight") != null; } catch (ArgumentOutOfRangeException) { return false; } })))
                Thread.Sleep(50);
            string command;
            while ((command = Console.ReadLine()) != null)
            {
                string[] parts = command.Split(new[] { ' ' }, 2);
                string answer = "ok";
                try { answer = Do(parts[0], parts.Length > 1 ? parts[1] : "") ?? "ok"; }
                catch (Exception e) { answer = "error " + e.GetBaseException().Message; }
                Console.WriteLine("@@ " + answer.Replace("\r", "").Replace("\n", "\\n"));
                if (parts[0] == "close") break;
            }
            window.Join();
        }

        /// <summary>A control of the window by the name of its job; same kinds are told apart by place.</summary>
        static Control Field(string name)
        {
            string[] kinds = { "editor HighlightingPanel", "console ConsolePanel", "runlight TwoToneBlinkingButton", "drag DragHandle",
                "copy paste save ImageButton", "reload run bind execute ImageToggle", "edit keep force ImageSwitch" };
            foreach (string kind in kinds)
            {
                var names = kind.Split(' ');
                int index = Array.IndexOf(names, name);
                if (index < 0) continue;
                var found = new System.Collections.Generic.List<Control>();
                Collect(form, names[names.Length - 1], found);
                found.Sort((a, b) =>
                {
                    Point first = a.PointToScreen(Point.Empty), second = b.PointToScreen(Point.Empty);
                    return first.Y != second.Y ? first.Y.CompareTo(second.Y) : first.X.CompareTo(second.X);
                });
                return found[index];
            }
            throw new ArgumentException(name);
        }

        static void Collect(Control parent, string type, System.Collections.Generic.List<Control> found)
        {
            foreach (Control control in parent.Controls)
            {
                if (control.GetType().Name == type) found.Add(control);
                Collect(control, type, found);
            }
        }

        static object Member(object target, string name)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (field != null) return field.GetValue(target);
                var property = type.GetProperty(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (property != null) return property.GetValue(target);
            }
            return null;
        }

        static void Call(object target, string name, params object[] arguments) =>
            typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, arguments);

        static string Do(string verb, string argument)
        {
            switch (verb)
            {
                // text: the content of a control field (editor, console, or a light's colour)
                case "text": return (string)form.Invoke((Func<string>)(() => Text(Field(argument))));
                case "light": return (string)form.Invoke((Func<string>)(() => ((SolidBrush)Member(Field(argument), "CurrentBrush")).Color.Name));
                case "on": return form.Invoke((Func<object>)(() => Member(Field(argument), "IsOn"))).ToString();
                case "location": return (string)form.Invoke((Func<string>)(() => form.Location.X + "," + form.Location.Y));
                case "wait":
                    // waits for the run light to settle on its colour, up to 20 seconds
                    for (int i = 0; i < 400; i++)
                    {
                        string colour = Do("light", "runlight");
                        if (colour == argument) return colour;
                        Thread.Sleep(50);
                    }
                    return Do("light", "runlight");
                case "waittext":
                    string[] parts = argument.Split(new[] { ' ' }, 2);
                    for (int i = 0; i < 400 && !Do("text", parts[0]).Contains(parts[1]); i++) Thread.Sleep(50);
                    return Do("text", parts[0]);
            }
            form.Invoke((Action)(() => Act(verb, argument)));
            return null;
        }

        static string Text(object panel) => (string)Member(panel, "Content");

        static void Act(string verb, string argument)
        {
            switch (verb)
            {
                case "click": Call(Field(argument), "OnClick", EventArgs.Empty); break;
                case "type":
                    var editor = (RichTextBox)Member(Field("editor"), "Editor");
                    Call(editor, "OnPreviewKeyDown", new PreviewKeyDownEventArgs(Keys.A));
                    editor.Text = argument.Replace("\\n", "\n");
                    break;
                case "f5": Call(Member(Field("editor"), "Editor"), "OnPreviewKeyDown", new PreviewKeyDownEventArgs(Keys.F5)); break;
                case "input": ((RichTextBox)Member(Field("console"), "Editor")).AppendText(argument + "\n"); break;
                case "drag":
                    var handle = Field("drag");
                    string[] by = argument.Split(',');
                    Call(handle, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                    Call(handle, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, int.Parse(by[0]), int.Parse(by[1]), 0));
                    Call(handle, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, int.Parse(by[0]), int.Parse(by[1]), 0));
                    break;
                case "close": form.Close(); break;
            }
        }
    }
}
