using System;
using System.Linq;
using System.Threading;
using JalteTo.ScaleLib.Scale;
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
            Assert.IsType<JalteTo.ScaleLib.ScalePlugins.MassaK.Scale>(ScaleEnumerator.GetScaleById("3eb21e53-6a9b-4475-962e-be7a61271824"));
            Assert.Null(ScaleEnumerator.GetScaleById(""));
            Assert.Null(ScaleEnumerator.GetScaleById(Guid.NewGuid()));
            scales.Clear();
            Assert.Equal(10, ScaleEnumerator.Enumerate().Count);
        }

        [Fact]
        public void ControlWithEmulatorRaisesWeightChangedUntilDisposed()
        {
            var control = new ScaleControl(EmulatorId, null);
            var changes = 0;
            control.WeightChanged += (s, e) =>
            {
                Assert.NotNull(e.WeightInfo);
                Interlocked.Increment(ref changes);
            };
            control.Start();
            SpinWait.SpinUntil(() => changes >= 2, 5000);
            control.Dispose();
            Assert.True(changes >= 2);
            Assert.NotNull(control.Weight);
        }

        [Fact]
        public void ReceiverForwardsEmulatorReadingsAndStops()
        {
            var receiver = new ScaleWeightReceiver();
            var changes = 0;
            receiver.WeightChanged += (s, e) => Interlocked.Increment(ref changes);

            receiver.ScaleId = EmulatorId;
            Assert.True(SpinWait.SpinUntil(() => changes >= 1, 5000));
            receiver.Stop();
            var stoppedAt = changes;
            Thread.Sleep(1200);
            Assert.Equal(stoppedAt, changes);

            // no port: a real scale does not start
            receiver.ScaleId = "3eb21e53-6a9b-4475-962e-be7a61271824";
            Thread.Sleep(700);
            Assert.Equal(stoppedAt, changes);
        }
    }
}
