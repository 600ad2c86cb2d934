/*
 * These xUnit tests run the scanner library against a stub device tree with one HID device
 * directory whose tty is a FIFO. The constructor drains the FIFO before each test so no earlier
 * bytes leak in. Each test writes bytes with Send, collects events in a list under a lock, and
 * waits up to five seconds for them. StopReading then ends the reader and asserts that stopping
 * took under two seconds. The enumerator test briefly adds a second device directory with the same
 * HID_ID and removes it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using JalteTo.Intermec.Scanner;
using Xunit;

namespace Tests.Scanner
{
    /// <summary>
    /// Runs inside stubs/device/run.sh: one scanner in /sys/bus/hid/devices whose tty is a FIFO.
    /// </summary>
    public class ScannerTests
    {
        private const string DevicesDirectory = "/sys/bus/hid/devices";
        /// <summary>
        /// Without SCANNER_TTY set, the port is /dev/ttyScanner0.
        /// </summary>
        private static readonly string Port = "/dev/" + (Environment.GetEnvironmentVariable("SCANNER_TTY") ?? "ttyScanner0");

        /// <summary>Each test starts with nothing left unread in the FIFO.</summary>
        public ScannerTests()
        {
            Drain(Port);
        }

        public static void Drain(string fifo)
        {
            // With iflag=nonblock, dd reads what is buffered and then ends instead of waiting for
            // more data. Stderr is read to the end before WaitForExit so a full stderr pipe cannot
            // stall the process.
            var dd = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("dd", "if=" + fifo + " iflag=nonblock of=/dev/null") { UseShellExecute = false, RedirectStandardError = true });
            dd.StandardError.ReadToEnd();
            dd.WaitForExit();
        }

        internal static void Send(string port, params string[] parts)
        {
            using (var fifo = new FileStream(port, FileMode.Open, FileAccess.Write))
            {
                foreach (var part in parts)
                {
                    var bytes = Encoding.GetEncoding("iso-8859-1").GetBytes(part);
                    fifo.Write(bytes, 0, bytes.Length);
                    fifo.Flush();
                    // The 150 ms pause after each part makes the reader see separate chunks. Test
                    // cases can then split a line, or a CR and its LF, across reads.
                    Thread.Sleep(150);
                }
            }
        }

        /// <summary>A port reader on an idle scanner stops within about one 500 ms poll.</summary>
        private static void StopReading(Action stop)
        {
            // Waiting 700 ms puts the stop call after at least one 500 ms poll has timed out with
            // no data.
            Thread.Sleep(700); // past a poll that timed out
            var watch = System.Diagnostics.Stopwatch.StartNew();
            stop();
            Assert.True(watch.ElapsedMilliseconds < 2000, "stopping took " + watch.ElapsedMilliseconds + " ms");
        }

        private static bool WaitUntil(Func<bool> condition)
        {
            return SpinWait.SpinUntil(condition, 5000);
        }

        [Fact]
        public void EnumeratorReadsNameIdAndPortAndMergesOneId()
        {
            var device = Assert.Single(HIDInputDeviceEnumerator.GetDevices());
            Assert.Equal("Barcode Scanner", device.Name);
            Assert.Equal("0003:00000C2E:00000B61", device.Id);
            Assert.Equal(new[] { Port }, device.Ports);

            // This uevent carries the same HID_ID as the stub device, so GetDevices must still
            // return one device, now with both ports.
            var second = Path.Combine(DevicesDirectory, "0003:0C2E:0B61.0002");
            Directory.CreateDirectory(Path.Combine(second, "tty", "ttyACM7"));
            File.WriteAllText(Path.Combine(second, "uevent"), "HID_ID=0003:00000C2E:00000B61\nHID_NAME=Barcode Scanner\n");
            try
            {
                var merged = Assert.Single(HIDInputDeviceEnumerator.GetDevices());
                Assert.Equal(new[] { Port, "/dev/ttyACM7" }.OrderBy(x => x), merged.Ports.OrderBy(x => x));
            }
            finally
            {
                Directory.Delete(second, true);
            }
        }

        [Fact]
        public void ScannerRaisesOneLinePerNewlineWithoutCr()
        {
            var lines = new List<string>();
            var scanner = new JalteTo.Intermec.Scanner.Scanner(Port);
            scanner.Scanned += (s, e) => { lock (lines) lines.Add(e.Data); };
            try
            {
                // "4600" and "123\r\n" give "4600123". "2000", "000000015\r" and "\n" give
                // "2000000000015", with the CR dropped even when it arrives in a different write
                // from its LF.
                Send(Port, "4600", "123\r\n2000", "000000015\r", "\n");
                Assert.True(WaitUntil(() => { lock (lines) return lines.Count >= 2; }));
                Assert.Equal(new[] { "4600123", "2000000000015" }, lines);
            }
            finally
            {
                StopReading(scanner.Dispose);
            }
        }

        [Fact]
        public void ExternalKeyboardRaisesOneKeyPerByte()
        {
            var keys = new List<byte>();
            var keyboard = new ExternalKeyboard(Port);
            keyboard.ExternalKeyEvent += (s, e) => { lock (keys) keys.Add(e.Key); };
            try
            {
                Send(Port, "1.\u001b");
                Assert.True(WaitUntil(() => { lock (keys) return keys.Count >= 3; }));
                // The bytes 0x31, 0x2e and 0x1b are the characters '1', '.' and ESC, each raised
                // as its own event.
                Assert.Equal(new byte[] { 0x31, 0x2e, 0x1b }, keys);
            }
            finally
            {
                StopReading(keyboard.Dispose);
            }
        }

        [Fact]
        public void ScannerReceiverForwardsScansUntilStopped()
        {
            var lines = new List<string>();
            var receiver = new ScannerDataReceiver();
            receiver.Scanned += (s, e) => { lock (lines) lines.Add(e.Data); };
            // Only Device is assigned before sending, and T1 must still arrive, so assigning a
            // device is enough to start forwarding.
            receiver.Device = HIDInputDeviceEnumerator.GetDevices().First();

            Send(Port, "T1\r\n");
            Assert.True(WaitUntil(() => { lock (lines) return lines.Count == 1; }));
            StopReading(receiver.Stop);
            // After Stop, T2 must never reach the handler. The 300 ms sleep gives a reader that is
            // still running time to deliver it.
            Send(Port, "T2\r\n");
            Thread.Sleep(300);

            Assert.Equal(new[] { "T1" }, lines);
        }

        [Fact]
        public void KeyboardReceiverForwardsKeysUntilStopped()
        {
            var keys = new List<byte>();
            var receiver = new ExternalKeyboardDataReceiver();
            receiver.KeyPressedEvent += (s, e) => { lock (keys) keys.Add(e.Key); };
            receiver.Device = HIDInputDeviceEnumerator.GetDevices().First();

            Send(Port, "7");
            Assert.True(WaitUntil(() => { lock (keys) return keys.Count == 1; }));
            // As in the scanner test, the "8" sent after Stop must not be recorded.
            StopReading(receiver.Stop);
            Send(Port, "8");
            Thread.Sleep(300);

            Assert.Equal(new byte[] { 0x37 }, keys);
        }
    }
}
