/*
 * Starts the app: console logging, GUI initialisation, project loading with progress logged as
 * "percent text", then the main form.
 */
using Common;
using JalteTo.Intermec.Gui;
using JalteTo.Logs;
using SimplePackingPrinter.Data;

namespace SimplePackingPrinter
{
    public static class Program
    {
        public static void Main()
        {
            Logger.RegisterLogger(new ConsoleLogger());
            Application.Init();
            Project project = ProjectLoader.LoadProject((progress, text) => Logger.Info("{0}% {1}", progress, text));
            new MainForm(project).Show();
        }
    }
}
