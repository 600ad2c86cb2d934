/*
 * Checks plugin discovery through ScaleEnumerator and ScaleWeightReceiver. The receiver runs the
 * scale named by ScaleId and raises WeightChanged with its readings until stopped.
 */
using System;
using System.Linq;
using System.Threading;
using JalteTo.ScaleLib.Scale;
using Tests.Logs;
using Xunit;

namespace Tests.ScaleLib
{
    public class ScaleControlTests
    {
        private static readonly string EmulatorId = JalteTo.ScaleLib.ScalePlugins.Emulator.Scale.EmulatorId.ToString();

        [Fact]
        public void EnumeratorFindsAllTenPluginsById()
        {
            var scales = ScaleEnumerator.Enumerate();

            Assert.Equal(10, scales.Count);
            Assert.Equal(10, scales.Select(s => s.Id).Distinct().Count());
            Assert.Equal(10, scales.Select(s => s.GetFriendlyName()).Distinct().Count());
            // GetScaleById takes a string or a Guid. This id belongs to the MassaK plugin, and an
            // empty or unknown id gives null.
            Assert.IsType<JalteTo.ScaleLib.ScalePlugins.MassaK.Scale>(ScaleEnumerator.GetScaleById("3eb21e53-6a9b-4475-962e-be7a61271824"));
            Assert.Null(ScaleEnumerator.GetScaleById(""));
            Assert.Null(ScaleEnumerator.GetScaleById(Guid.NewGuid()));
            // Clearing the returned list must not shrink what the next Enumerate returns.
            scales.Clear();
            Assert.Equal(10, ScaleEnumerator.Enumerate().Count);
        }

        [Fact]
        public void ReceiverForwardsEmulatorReadingsAndStops()
        {
            var receiver = new ScaleWeightReceiver();
            var changes = 0;
            // Interlocked is used because the handler adds to the count while the test thread
            // spins on it.
            receiver.WeightChanged += (s, e) => Interlocked.Increment(ref changes);

            receiver.ScaleId = EmulatorId;
            Assert.True(SpinWait.SpinUntil(() => changes >= 1, 5000));
            receiver.Stop();
            var stoppedAt = changes;
            // A quiet 1.2 seconds after Stop shows the readings have ended.
            Thread.Sleep(1200);
            Assert.Equal(stoppedAt, changes);

            // no port: a real scale does not start
            receiver.ScaleId = "3eb21e53-6a9b-4475-962e-be7a61271824";
            Thread.Sleep(700);
            Assert.Equal(stoppedAt, changes);

            // a start failure is logged, not thrown, even when the id holds braces
            var log = CollectingLogger.First;
            receiver.ScalePort = "/dev/ttyNoSuchScale";
            receiver.ScaleId = "{6a9f13e8-ff98-4ed1-b334-423e8bf1d48a}";
            // Looked up as the last log entry holding part of the id. The message keeps the id's
            // braces and names the port.
            Assert.Contains("[TRACE] Can't start scale {6a9f13e8-ff98-4ed1-b334-423e8bf1d48a} on /dev/ttyNoSuchScale.", log.Last("6a9f13e8"));
            // The failed start adds no readings either.
            Assert.Equal(stoppedAt, changes);
        }
    }
}
