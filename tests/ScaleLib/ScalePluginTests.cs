/*
 * Checks each scale plugin's reading of its wire protocol against a ScriptedStream. Answer maps
 * each request the plugin writes to a reply, or to null for silence; Idle supplies data nobody
 * asked for; AtEnd and ReadFailure make the stream end or fail. Each step changes the scripted
 * data and waits for the plugin to show the reading, or null for a bad reply, an ended stream or a
 * failure. The stream is detached in finally even when an assert fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using JalteTo.ScaleLib.Scale;
using Xunit;

namespace Tests.ScaleLib
{
    public class ScalePluginTests
    {
        /// <summary>
        /// Makes one char per given code, so a binary reply can be written as a string.
        /// </summary>
        private static string Bin(params int[] bytes)
        {
            return new string(bytes.Select(b => (char)b).ToArray());
        }

        /// <summary>Polls the plugin until a reading passes the check, or fails after the timeout.</summary>
        private static WeightInfo WaitFor(IScale scale, Func<WeightInfo, bool> check, int timeoutMs = 6000)
        {
            // The deadline is fixed once, so slow calls count against the timeout. Polls are 50 ms
            // apart, and the last reading goes into the failure message.
            var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            WeightInfo last = null;
            while (DateTime.UtcNow < until)
            {
                last = scale.GetWeightInfo();
                if (check(last)) return last;
                Thread.Sleep(50);
            }
            throw new Xunit.Sdk.XunitException("No expected reading; last was " + (last == null ? "null" : last.ToString()));
        }

        private static void AssertReading(WeightInfo wi, decimal weight, WeightUnit unit, StableState stable, WeightType type)
        {
            Assert.Equal(weight, wi.Weight);
            Assert.Equal(unit, wi.WeightUnit);
            Assert.Equal(stable, wi.StableState);
            Assert.Equal(type, wi.WeightType);
        }

        [Fact]
        public void A4DReadsStatusThenSignedWeight()
        {
            var scale = new JalteTo.ScaleLib.ScalePlugins.A4D.Scale();
            var weight = Bin(0xE2, 0x04); // 1250 in 0.01 steps
            string once = null;
            var stream = new ScriptedStream();
            stream.Answer = r =>
            {
                // Requests starting 0x48 get the status reply, 0x45 gets the weight, and any other
                // request gets no answer.
                if (r[0] == 0x48) return Bin(0x80, 0x04);
                // The one-off reply replaces the weight for a single non-status request and is
                // then cleared.
                var reply = once ?? weight;
                once = null;
                return r[0] == 0x45 ? reply : null;
            };
            try
            {
                scale.SetStream(stream);
                AssertReading(WaitFor(scale, w => w != null), 12.50m, WeightUnit.kg, StableState.Stable, WeightType.Unknown);
                // a weight read once is not confirmed, so it is never shown
                once = Bin(0x0F, 0x27);
                // For 1.5 s every reading must stay 12.50 although the one-off reply was served,
                // as the null check after the loop confirms.
                var until = DateTime.UtcNow.AddMilliseconds(1500);
                for (; DateTime.UtcNow < until; Thread.Sleep(10))
                    Assert.Equal(12.50m, scale.GetWeightInfo().Weight);
                Assert.Null(once);
                weight = Bin(0xE2, 0x84); // bit 15: negative
                WaitFor(scale, w => w != null && w.Weight == -12.50m);
                // A reply one byte short must give no reading rather than a stale one.
                weight = Bin(0xE2); // short reply
                WaitFor(scale, w => w == null);
                weight = Bin(0xE2, 0x04);
                WaitFor(scale, w => w != null);
                stream.ReadFailure = new IOException("the port is gone"); // cleared, and the process goes on
                WaitFor(scale, w => w == null);
            }
            finally
            {
                scale.SetStream(null);
            }
        }

        [Fact]
        public void APAsksStatusThenReadsFifteenByteRecord()
        {
            var scale = new JalteTo.ScaleLib.ScalePlugins.AP.Scale();
            var record = "  S 12.345kg\r\n ";
            var stream = new ScriptedStream();
            // Byte 5 asks status and gets ACK; byte 17 asks for the record. The record is 15
            // characters: two spaces, the state letter, a sign place, the weight, the unit, CR LF
            // and a space.
            stream.Answer = r => r[0] == 5 ? Bin(6) : r[0] == 17 ? record : null;
            try
            {
                scale.SetStream(stream);
                AssertReading(WaitFor(scale, w => w != null), 12.345m, WeightUnit.kg, StableState.Stable, WeightType.Unknown);
                record = "  O 12.345kg\r\n "; // overload stays overload on a repeated weight
                WaitFor(scale, w => w != null && w.StableState == StableState.Overload);
                // After 300 ms of the same record the state must still be overload and not turn
                // stable.
                Thread.Sleep(300);
                Assert.Equal(StableState.Overload, scale.GetWeightInfo().StableState);
                record = "  U-00.250 g\r\n ";
                // unstable at first, stable once the same weight repeats
                WaitFor(scale, w => w != null && w.Weight == -0.25m && w.WeightUnit == WeightUnit.g && w.StableState == StableState.Stable);
                // An unknown state letter gives no reading.
                record = "  X 12.345kg\r\n ";
                WaitFor(scale, w => w == null);
            }
            finally
            {
                scale.SetStream(null);
            }
        }

        /// <summary>Answers the status request with ACK, then the weight request with a record cut short, after which the stream ends.</summary>
        private static Func<byte[], string> CutShortThenEnded(ScriptedStream stream, string part)
        {
            return r =>
            {
                if (r[0] == 5) return Bin(6);
                // The end is set while answering, so the plugin reads the partial record and then
                // finds the stream ended.
                stream.AtEnd = true;
                return part;
            };
        }

        [Fact]
        public void APClearsTheReadingWhenTheScaleFallsSilentOrItsStreamEnds()
        {
            var scale = new JalteTo.ScaleLib.ScalePlugins.AP.Scale();
            var silent = false;
            var stream = new ScriptedStream { ReadTimeoutCap = 5 };
            stream.Answer = r => silent ? null : r[0] == 5 ? Bin(6) : "  S 12.345kg\r\n ";
            try
            {
                scale.SetStream(stream);
                WaitFor(scale, w => w != null);
                silent = true; // a hundred timeouts in a row
                // The longer wait allows for that run of timeouts before the reading is cleared.
                WaitFor(scale, w => w == null, 15000);
                silent = false;
                // Once answers resume, the reading must come back without a new SetStream.
                WaitFor(scale, w => w != null);
                // A record cut short, followed by the end of the stream, must clear the reading
                // rather than keep the last one.
                stream.Answer = CutShortThenEnded(stream, "  S 12");
                WaitFor(scale, w => w == null);
            }
            finally
            {
                scale.SetStream(null);
            }
        }

        [Fact]
        public void DBHAsksStatusThenReadsFifteenByteRecord()
        {
            var scale = new JalteTo.ScaleLib.ScalePlugins.DBH.Scale();
            var record = "  O-01.500lb\r\n ";
            var stream = new ScriptedStream();
            // Same framing as AP, with 0x11 asking for the record. This one carries overload, a
            // minus sign and the lb unit.
            stream.Answer = r => r[0] == 5 ? Bin(6) : r[0] == 0x11 ? record : null;
            try
            {
                scale.SetStream(stream);
                AssertReading(WaitFor(scale, w => w != null), -1.5m, WeightUnit.lb, StableState.Overload, WeightType.Unknown);
                // An unknown unit gives no reading.
                record = "  S 01.500xx\r\n ";
                WaitFor(scale, w => w == null);
                record = "  S 01.500lb\r\n ";
                WaitFor(scale, w => w != null);
                stream.Answer = CutShortThenEnded(stream, "  S 01");
                WaitFor(scale, w => w == null);
            }
            finally
            {
                scale.SetStream(null);
            }
        }

        [Fact]
        public void BWRequestsEachLine()
        {
            var scale = new JalteTo.ScaleLib.ScalePlugins.BW.Scale();
            var line = "ST,NT,   0012.345 kg\r\n";
            var stream = new ScriptedStream();
            // Only request byte 68 is answered. The line holds stability, then gross or net, then
            // a fixed-width weight and unit.
            stream.Answer = r => r[0] == 68 ? line : null;
            try
            {
                scale.SetStream(stream);
                AssertReading(WaitFor(scale, w => w != null), 12.345m, WeightUnit.kg, StableState.Stable, WeightType.Net);
                line = "US,GS,   0000.500 oz\r\n";
                // US and GS give an unstable gross reading, where ST and NT gave a stable net one.
                AssertReading(WaitFor(scale, w => w != null && w.Weight == 0.5m), 0.5m, WeightUnit.oz, StableState.Unstable, WeightType.Gross);
                line = "ST,NT,   -012.345 kg\r\n"; // negative net weight after taring
                WaitFor(scale, w => w != null && w.Weight == -12.345m);
                line = "ST,NT,  0012.345 kg\r\n";
                WaitFor(scale, w => w == null);
                line = "ST,NT,   0012.345 kg\r\n";
                WaitFor(scale, w => w != null);
                line = null; // the stream ends
                stream.AtEnd = true;
                WaitFor(scale, w => w == null);
            }
            finally
            {
                scale.SetStream(null);
            }
        }

        [Fact]
        public void BWContinuousTakesTheSecondLineSent()
        {
            var scale = new JalteTo.ScaleLib.ScalePlugins.BW_Cont.Scale();
            var line = "OL,GS,   0150.000 lb\r\n";
            // Nothing is answered. Idle hands over the current line whenever the plugin reads, as
            // from a scale that sends unasked.
            var stream = new ScriptedStream { Idle = () => line };
            try
            {
                scale.SetStream(stream);
                AssertReading(WaitFor(scale, w => w != null), 150m, WeightUnit.lb, StableState.Overload, WeightType.Gross);
                // XX is neither gross nor net, so there is no reading.
                line = "ST,XX,   0150.000 lb\r\n";
                WaitFor(scale, w => w == null);
                line = "ST,NT,   -000.250 lb\r\n"; // negative net weight after taring
                AssertReading(WaitFor(scale, w => w != null), -0.25m, WeightUnit.lb, StableState.Stable, WeightType.Net);
                stream.AtEnd = true;
                WaitFor(scale, w => w == null);
            }
            finally
            {
                scale.SetStream(null);
            }
            // The plugin must never have written a request.
            Assert.Empty(stream.Written);
        }

        [Fact]
        public void CIRequestsWithZeroByte()
        {
            var scale = new JalteTo.ScaleLib.ScalePlugins.CI.Scale();
            var line = "US,GS,   0001.250  g\r\n";
            var stream = new ScriptedStream();
            stream.Answer = r => r[0] == 0 ? line : null;
            try
            {
                scale.SetStream(stream);
                AssertReading(WaitFor(scale, w => w != null), 1.25m, WeightUnit.g, StableState.Unstable, WeightType.Gross);
                // A letter inside the weight field gives no reading.
                line = "ST,NT,   00a1.250  g\r\n";
                WaitFor(scale, w => w == null);
                line = "ST,NT,   -001.250  g\r\n"; // negative net weight after taring
                WaitFor(scale, w => w != null && w.Weight == -1.25m);
                line = null; // the stream ends
                stream.AtEnd = true;
                WaitFor(scale, w => w == null);
            }
            finally
            {
                scale.SetStream(null);
            }
        }

        [Fact]
        public void CitizenBecomesStableOnRepeatedWeight()
        {
            var scale = new JalteTo.ScaleLib.ScalePlugins.Citizen.Scale();
            var line = "    -          12.345 mg\r\n";
            var stream = new ScriptedStream();
            // The request is the three ASCII characters [W], and the minus sign stands apart from
            // the digits.
            stream.Answer = r => System.Text.Encoding.ASCII.GetString(r) == "[W]" ? line : null;
            try
            {
                scale.SetStream(stream);
                AssertReading(WaitFor(scale, w => w != null), -12.345m, WeightUnit.mg, StableState.Unstable, WeightType.Unknown);
                // The first reading is unstable; it must turn stable once the same weight comes
                // again.
                WaitFor(scale, w => w != null && w.StableState == StableState.Stable);
                // One unit letter missing gives no reading.
                line = "    -          12.345 m\r\n";
                WaitFor(scale, w => w == null);
                line = "    -          12.345 mg\r\n";
                WaitFor(scale, w => w != null);
                line = null; // the stream ends
                stream.AtEnd = true;
                WaitFor(scale, w => w == null);
            }
            finally
            {
                scale.SetStream(null);
            }
        }

        [Fact]
        public void EDHTakesTheSecondLineSent()
        {
            var scale = new JalteTo.ScaleLib.ScalePlugins.EDH.Scale();
            var line = "ST,NT,  012.50  kg\r\n";
            // As with BW_Cont, data arrives only through Idle.
            var stream = new ScriptedStream { Idle = () => line };
            try
            {
                scale.SetStream(stream);
                AssertReading(WaitFor(scale, w => w != null), 12.50m, WeightUnit.kg, StableState.Stable, WeightType.Net);
                line = "ST,NT,  012.50  k\r\n";
                WaitFor(scale, w => w == null);
                line = "ST,NT,  -12.50  kg\r\n"; // negative net weight after taring
                WaitFor(scale, w => w != null && w.Weight == -12.50m);
                stream.AtEnd = true;
                WaitFor(scale, w => w == null);
            }
            finally
            {
                scale.SetStream(null);
            }
        }

        [Fact]
        public void MassaKReadsFiveByteReply()
        {
            var scale = new JalteTo.ScaleLib.ScalePlugins.MassaK.Scale();
            var reply = Bin(0x80, 1, 0xE8, 0x03, 0x00);
            var stream = new ScriptedStream();
            stream.Answer = r => r[0] == 0x4a ? reply : null;
            try
            {
                scale.SetStream(stream);
                AssertReading(WaitFor(scale, w => w != null), 0.1m, WeightUnit.g, StableState.Stable, WeightType.Net);
                reply = Bin(0x10, 4, 0xE8, 0x03, 0x80);
                // Each wait also needs the weight to differ, because the previous reply's reading
                // would already pass a plain null check.
                AssertReading(WaitFor(scale, w => w != null && w.Weight != 0.1m), -10m, WeightUnit.g, StableState.Unstable, WeightType.Gross);
                reply = Bin(0x80, 0, 0x40, 0x9C, 0x00); // magnitude 40000 is unsigned
                AssertReading(WaitFor(scale, w => w != null && w.Weight != -10m), 40m, WeightUnit.g, StableState.Stable, WeightType.Net);
                // the reply comes in two reads
                string tail = null;
                // The first read gets two bytes and sets the rest, which Idle hands over once and
                // then clears. The plugin must join the two reads into one reply.
                stream.Answer = r => { tail = Bin(0x10, 0x27, 0x00); return Bin(0x80, 1); };
                stream.Idle = () => { var t = tail; tail = null; return t; };
                WaitFor(scale, w => w != null && w.Weight == 1m);
                stream.ReadFailure = new IOException("the port is gone"); // cleared, and the process goes on
                WaitFor(scale, w => w == null);
                // With the failure cleared, readings return on the same stream.
                stream.ReadFailure = null;
                WaitFor(scale, w => w != null);
                stream.AtEnd = true;
                WaitFor(scale, w => w == null);
                // A stream that ended and then resumes must give readings again.
                stream.AtEnd = false;
                WaitFor(scale, w => w != null);
                stream.Answer = r => null; // a silent scale
                WaitFor(scale, w => w == null);
            }
            finally
            {
                scale.SetStream(null);
            }
        }

        [Fact]
        public void EmulatorGivesReadingsWithoutStream()
        {
            // The emulator needs no stream; it is taken from the enumerator and only polled.
            var scale = ScaleEnumerator.GetScaleById(JalteTo.ScaleLib.ScalePlugins.Emulator.Scale.EmulatorId);
            var first = WaitFor(scale, w => w != null);
            // The first reading lies between 0 and 10, and a different weight must follow.
            Assert.InRange(first.Weight, 0m, 10m);
            Assert.NotEqual(first.Weight, WaitFor(scale, w => w != null && w.Weight != first.Weight).Weight);
        }
    }
}
