using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalteTo.Intermec.Gui;
using JalteTo.Intermec.Gui.Controls;
using JalteTo.Intermec.Gui.Events;
using JalteTo.Intermec.Gui.Forms;
using Xunit;

namespace Tests.Gui
{
    /// <summary>Runs an action on the main thread from inside the host form's loop.</summary>
    public class ActionEvent : IEvent
    {
        public readonly Action Action;
        public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
        public Exception Error;

        public ActionEvent(Action action)
        {
            Action = action;
        }
    }

    /// <summary>A plain form, as the program's own screens are, that runs ActionEvents.</summary>
    public class HostForm : Form
    {
        public HostForm()
        {
            Caption = "HOST";
        }

        protected override void BuildLayout(FormLayoutBuilder builder)
        {
            builder.AddButton(1, 1, 1).Text = "HOST BUTTON";
        }

        protected override bool OnEvent(IEvent evt)
        {
            var action = evt as ActionEvent;
            if (action == null)
                return false;
            try
            {
                action.Action();
            }
            catch (Exception ex)
            {
                action.Error = ex;
            }
            action.Done.Set();
            return true;
        }
    }

    /// <summary>
    /// Starts the GUI on the stand-in device the way the program does (Application.Init, then a
    /// form's loop on this thread) while a driver thread presses keys and reads the screen file.
    /// </summary>
    public static class GuiHost
    {
        public static readonly string ScreenFile = Environment.GetEnvironmentVariable("EVAS_SCREEN") ?? "/tmp/screen.txt";

        /// <summary>Runs the form made by makeForm until it closes; driver runs meanwhile on another thread.</summary>
        public static void Run<T>(Func<T> makeForm, Action<T> driver) where T : Form
        {
            Application.Init();
            var form = makeForm();
            Exception failure = null;
            var task = Task.Run(() =>
            {
                try
                {
                    WaitUntil(() => form.EventLoop != null);
                    driver(form);
                }
                catch (Exception ex)
                {
                    failure = ex;
                    // leave every open loop so the test ends
                    for (var i = 0; i < 10; i++)
                    {
                        Press(Keys.Back);
                        Thread.Sleep(100);
                    }
                }
            });
            Application.ExecLoop(form);
            task.Wait();
            if (failure != null)
                throw new Exception("driver failed", failure);
        }

        /// <summary>Starts the action on the main thread and returns at once; Done tells when it ends.</summary>
        public static ActionEvent Begin(Action action)
        {
            var evt = new ActionEvent(action);
            Application.PostEvent(evt);
            return evt;
        }

        public static void End(ActionEvent evt)
        {
            Assert.True(evt.Done.Wait(10000), "action did not return");
            if (evt.Error != null)
                throw new Exception("action failed", evt.Error);
        }

        public static void Press(Keys key)
        {
            Application.PostEvent(new KeyDownEvent(key));
            Application.PostEvent(new KeyUpEvent(key));
        }

        public static void Press(params Keys[] keys)
        {
            foreach (var key in keys)
                Press(key);
        }

        public static string[] ScreenLines()
        {
            try
            {
                return File.ReadAllLines(ScreenFile);
            }
            catch (IOException)
            {
                return new string[0];
            }
        }

        /// <summary>The text of a screen line: what follows "layer= x= y= color=".</summary>
        public static string TextOf(string line)
        {
            return string.Join(" ", line.Split(' ').Skip(4));
        }

        /// <summary>Waits until a screen line's text contains the given text; returns that line.</summary>
        public static string WaitForScreen(string text)
        {
            string found = null;
            Assert.True(WaitUntil(() => (found = ScreenLines().FirstOrDefault(l => TextOf(l).Contains(text))) != null),
                "screen never showed \"" + text + "\":\n" + string.Join("\n", ScreenLines()));
            return found;
        }

        /// <summary>Waits until no screen line's text contains the given text.</summary>
        public static void WaitGone(string text)
        {
            Assert.True(WaitUntil(() => !ScreenLines().Any(l => TextOf(l).Contains(text))), "screen still shows \"" + text + "\"");
        }

        public static bool WaitUntil(Func<bool> condition, int timeoutMs = 5000)
        {
            return SpinWait.SpinUntil(() =>
            {
                if (condition())
                    return true;
                Thread.Sleep(20);
                return false;
            }, timeoutMs);
        }

        /// <summary>Waits until the button is focused, so a key posted next goes to a settled form.</summary>
        public static void WaitFocused(Button button)
        {
            Assert.True(WaitUntil(() => button.Focused), "\"" + button.Text + "\" never got the focus");
        }

        public static void WaitFocused(Form form, string text)
        {
            Assert.True(WaitUntil(() => FocusedLine(text) != null), "\"" + text + "\" never got the focus:\n" + string.Join("\n", ScreenLines()));
        }

        /// <summary>A focused button's text is white on green.</summary>
        private static string FocusedLine(string text)
        {
            return ScreenLines().FirstOrDefault(l => l.Contains("color=#FFFFFF") && TextOf(l).Trim() == text);
        }
    }
}
