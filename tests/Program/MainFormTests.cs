/*
 * Runs the main screen on the sample project with settings that print on a stable weight and on a
 * scan. Weight and scanner events are posted into the application, and the weight lines printed to
 * the PRINTER_OUTPUT file are read back. The file is set per test and deleted in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JalteTo.Intermec.Gui;
using JalteTo.Intermec.Gui.Events;
using JalteTo.ScaleLib.Scale;
using SimplePackingPrinter;
using SimplePackingPrinter.Data;
using SimplePackingPrinter.Print;
using Tests.Printer;
using Xunit;
using static Tests.Gui.GuiHost;

namespace Tests.Program
{
    public class MainFormTests : IDisposable
    {
        private readonly string m_output = Path.Combine(Path.GetTempPath(), "main-" + Guid.NewGuid() + ".txt");

        public MainFormTests()
        {
            Environment.SetEnvironmentVariable("PRINTER_OUTPUT", m_output);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PRINTER_OUTPUT", null);
            File.Delete(m_output);
        }

        private string[] Weights()
        {
            // "Text 200,40 " is the 12-character start of the Portion label's weight line, so
            // Substring(12) leaves the printed weight.
            return File.Exists(m_output) ? File.ReadAllLines(m_output).Where(l => l.StartsWith("Text 200,40 ")).Select(l => l.Substring(12)).ToArray() : new string[0];
        }

        private static void Weigh(decimal weight, StableState state)
        {
            // Each reading goes in as a weight event in kilograms with the given stability.
            Application.PostEvent(new WeightChangedEvent(new WeightInfo(weight, state) { WeightUnit = WeightUnit.kg }));
        }

        [Fact]
        public void StableWeightsAboveTheMinimumAndScansPrintPortionLabels()
        {
            // Settings are read again so that changes from other tests do not carry over, and this
            // test's values are then set on them.
            var settings = SettingsAndBindingTests.ReadAgain();
            settings.ScaleId = "";
            settings.WeightProcessor = Settings.WeightProcessors.Bizerba;
            settings.MinStableWeight = 0.5m;
            settings.PrintByStable = true;
            settings.PrintOnScanner = true;
            TestProject.Write();
            var project = ProjectLoader.LoadProject((progress, text) => { });
            Engine.Instance.ClearCache();

            Run(() => new MainForm(project), form =>
            {
                WaitForScreen("ВЕС: ---");
                Weigh(1.2m, StableState.Unstable);
                // The unstable 1.2 and the stable 0.4, below the 0.5 minimum, print nothing. Only
                // the stable 1.25 prints.
                Weigh(0.4m, StableState.Stable);
                Weigh(1.25m, StableState.Stable);
                WaitForScreen("ВЕС: 1.250 kg");
                Assert.True(WaitUntil(() => Weights().Length == 1));
                // The counter starts at 7 in the project and goes up by one with each printed
                // label.
                Assert.Equal(8, project.UserCounters[0].Value);

                Application.PostEvent(new ScannerEvent("4600000000000"));
                // A scan prints another label with the last stable weight.
                Assert.True(WaitUntil(() => Weights().Length == 2));
                Assert.Equal(new[] { "1.25", "1.25" }, Weights());
                Assert.Equal(9, project.UserCounters[0].Value);
                // The second label carried the counter as 8, the value before this print raised it
                // to 9.
                Assert.Contains("Text 20,200 8", File.ReadAllLines(m_output));

                // the scanner is stopped when the screen closes: a byte lets its reader leave
                var nudge = Task.Run(() => { System.Threading.Thread.Sleep(1500); Scanner.ScannerTests.Send("/dev/ttyScanner0", "\n"); });
                Press(Keys.Back);
                // Waiting for the task makes sure the byte has been sent before Run finishes.
                nudge.Wait();
            });
        }
    }
}
