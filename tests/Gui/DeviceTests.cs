/*
 * Tests the GUI library's device layer against files and environment the tests control. They cover
 * key events read from /dev/buttons, printer identity from PRINTER_CONFIG and /etc/version, and
 * the adapter and keyboard that Application.Init picks. They also cover text measuring on the
 * canvas, Init with a very long process list, and BackgroundWorker's progress, result and error
 * reporting. WithDevice swaps the firmware file and configuration variable around each check.
 * Private static fields of Application are read by name through reflection, so renaming them
 * breaks these tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using JalteTo.Intermec.Gui;
using JalteTo.Intermec.Gui.Events;
using Xunit;

namespace Tests.Gui
{
    /// <summary>The device side of the GUI library on the stand-in device.</summary>
    public class DeviceTests
    {
        private static void PressOnDevice(string codes)
        {
            Scanner.ScannerTests.Send("/dev/buttons", codes);
        }

        private static List<string> Collect(IKeyboard keyboard)
        {
            var events = new List<string>();
            // The lock is there because the handler may run on another thread than the test;
            // entries read as "EventTypeName Key".
            keyboard.OnKeyEvent += evt => { lock (events) events.Add(evt.GetType().Name + " " + evt.Key); };
            return events;
        }

        private static void AssertPresses(List<string> events)
        {
            PressOnDevice("\x90\x10\x8a\x0a");
            // Waits up to 5 seconds for four events; Equal then compares the whole list, so an
            // extra or reordered event fails the test.
            Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count >= 4; }, 5000));
            Assert.Equal(new[] { "KeyDownEvent Down", "KeyUpEvent Down", "KeyDownEvent BlueButton", "KeyUpEvent BlueButton" }, events);
        }

        [Fact]
        public void KeyboardReadsButtonsDevice()
        {
            using (var keyboard = new Keyboard())
            {
                AssertPresses(Collect(keyboard));
            }
        }

        [Fact]
        public void KeypadCallbackDeliversKeysAgainAfterAnEarlierKeypad()
        {
            // The first keypad is created and disposed straight away; the second must still
            // receive key callbacks after it.
            new IntermecKeypad().Dispose();
            using (var keypad = new IntermecKeypad())
            {
                var events = Collect(keypad);
                Thread.Sleep(1500); // past the first timer tick
                AssertPresses(events);
            }
        }

        private static void WithDevice(string config, string firmware, Action check)
        {
            // The old file content is restored exactly, but PRINTER_CONFIG is cleared afterwards
            // rather than set back to an earlier value.
            var version = File.ReadAllText("/etc/version");
            Environment.SetEnvironmentVariable("PRINTER_CONFIG", config);
            File.WriteAllText("/etc/version", firmware + "\n");
            try
            {
                check();
            }
            finally
            {
                File.WriteAllText("/etc/version", version);
                Environment.SetEnvironmentVariable("PRINTER_CONFIG", null);
            }
        }

        [Fact]
        public void PrinterInfoReadsNumbersFirmwareAndModel()
        {
            WithDevice("PM42A11000000020", "V10.17.0", () =>
            {
                PrinterInfo.Init();
                Assert.Equal("0000123456", PrinterInfo.SerialNumber);
                Assert.Equal("PM42A11000000020", PrinterInfo.ConfigurationNumber);
                Assert.Equal("V10.17.0", PrinterInfo.FirmwareVersion);
                Assert.True(PrinterInfo.FirmwareVersion_Late1017);
                Assert.Equal(PrinterModels.PM42, PrinterInfo.PrinterModel);
            });
            // A PM43 configuration gives the general PM model, and V10.16.9 does not count as
            // Late1017.
            WithDevice("PM43A01000000020", "V10.16.9", () =>
            {
                PrinterInfo.Init();
                Assert.False(PrinterInfo.FirmwareVersion_Late1017);
                Assert.Equal(PrinterModels.PM, PrinterInfo.PrinterModel);
            });
            // V11.0.0 counts as Late1017, so the check covers later major versions too, not only
            // 10.17 and above.
            WithDevice("PD42A11000000020", "V11.0.0", () =>
            {
                PrinterInfo.Init();
                Assert.True(PrinterInfo.FirmwareVersion_Late1017);
                Assert.Equal(PrinterModels.PC_PD, PrinterInfo.PrinterModel);
            });
        }

        private static object PrivateStatic(string name)
        {
            // A missing field name gives null from GetField, and GetValue then throws
            // NullReferenceException.
            return typeof(Application).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        [Theory]
        [InlineData("PM42A11000000020", "V10.17.0", "PM42DeviceAdapter", "IntermecKeypad")]
        [InlineData("PM42A11000000020", "V10.16.0", "PM42DeviceAdapter", "Keyboard")]
        [InlineData("PD42A11000000020", "V10.17.0", "PCPDDeviceAdapter", "Keyboard")]
        public void InitPicksAdapterAndKeyboardByModelAndFirmware(string config, string firmware, string adapter, string keyboard)
        {
            WithDevice(config, firmware, () =>
            {
                Application.Init();
                var deviceAdapter = (IDisposable)PrivateStatic("mS_deviceAdapter");
                try
                {
                    Assert.Equal(adapter, deviceAdapter.GetType().Name);
                    Assert.Equal(keyboard, PrivateStatic("mS_keyboard").GetType().Name);
                    using (var canvas = Application.CreateCanvas())
                    {
                        var text = canvas.CreateTextBlock("на " + adapter);
                        text.Show();
                        canvas.Update();
                        // canvas.Update writes the screen to GuiHost.ScreenFile, where the shown
                        // text must appear.
                        Assert.Contains("на " + adapter, File.ReadAllText(GuiHost.ScreenFile));
                        int small, large, height;
                        text.GetSizeHint(out small, out height);
                        text.FontSize = 40; // a new font size is measured anew
                        text.GetSizeHint(out large, out height);
                        Assert.True(large > small, small + " then " + large);
                        text.Dispose();
                    }
                }
                finally
                {
                    // Disposed in finally so the adapter is released even when an assertion fails.
                    deviceAdapter.Dispose();
                }
            });
        }

        [Fact]
        public void InitReturnsWhenTheProcessListIsLongerThanAPipeHolds()
        {
            // a process whose command line alone passes the 64 KiB pipe buffer that ps writes into
            using (var longLine = Process.Start(new ProcessStartInfo("bash", "-c read " + new string('x', 100000)) { UseShellExecute = false, RedirectStandardInput = true }))
            {
                try
                {
                    // Init runs on a pool thread so that a hang fails after 20 seconds instead of
                    // stalling the run; the task itself is not stopped then.
                    var init = Task.Run(() =>
                    {
                        Application.Init();
                        ((IDisposable)PrivateStatic("mS_deviceAdapter")).Dispose();
                    });
                    Assert.True(init.Wait(20000), "Init did not return");
                }
                finally
                {
                    // read waits on the redirected standard input, so bash stays alive until this
                    // Kill.
                    longLine.Kill();
                }
            }
        }

        [Fact]
        public void BackgroundWorkerReportsProgressThenDoneOrError()
        {
            var seen = new List<string>();
            var worker = BackgroundWorker.Create(w =>
            {
                w.ReportProgress(50, "half");
                return 42;
            });
            worker.Progress += (s, e) => seen.Add("progress " + e.Progress + " " + e.Text);
            worker.Done += (s, e) => seen.Add("done " + e.Result);
            worker.Run();
            Assert.True(SpinWait.SpinUntil(() => worker.IsDone, 5000));
            // Progress must come before Done, with the reported value and text, and Result holds
            // the delegate's return value.
            Assert.Equal(new[] { "progress 50 half", "done 42" }, seen);
            Assert.Equal(42, worker.Result);

            Exception reported = null;
            var failing = BackgroundWorker.Create(w => { throw new InvalidOperationException("no project"); });
            // A throwing delegate raises Error and not Done, and Result then throws an Exception
            // whose InnerException is the very exception reported.
            failing.Error += (s, e) => reported = e.Exception;
            failing.Done += (s, e) => seen.Add("done again");
            failing.Run();
            Assert.True(SpinWait.SpinUntil(() => failing.IsDone, 5000));
            Assert.IsType<InvalidOperationException>(reported);
            Assert.Same(reported, Assert.Throws<Exception>(() => failing.Result).InnerException);
            Assert.DoesNotContain("done again", seen);
        }
    }
}
