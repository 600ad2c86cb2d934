/*
 * Checks which weights the two print-decision processors print. Feed subscribes to Print before
 * the first reading and returns the weights in the order printed.
 */
using System.Collections.Generic;
using JalteTo.ScaleLib.Scale;
using SimplePackingPrinter.WeightProcessors;
using Xunit;

namespace Tests.Program
{
    public class WeightProcessorTests
    {
        private static WeightInfo W(decimal weight, bool stable = true)
        {
            return new WeightInfo(weight, stable ? StableState.Stable : StableState.Unstable);
        }

        private static List<decimal> Feed(IWeightProcessor processor, params WeightInfo[] readings)
        {
            var printed = new List<decimal>();
            processor.Print += (s, e) => printed.Add(e.Weight.Weight);
            foreach (var reading in readings)
                processor.AddWeight(reading);
            return printed;
        }

        [Fact]
        public void BizerbaPrintsEachNewStableWeightFromTheMinimumOnce()
        {
            // 0.04 is under the minimum. 0.05 prints but its repeat does not. Unstable 1.2 waits
            // and stable 1.2 prints once. The null breaks the run, so 1.2 prints again, and 1.3 is
            // new.
            var printed = Feed(new BizerbaLikeWeightProcessor(0.05m),
                W(0.04m), W(0.05m), W(0.05m), W(1.2m, false), W(1.2m), W(1.2m), null, W(1.2m), W(1.3m));

            Assert.Equal(new[] { 0.05m, 1.2m, 1.2m, 1.3m }, printed);
        }

        [Fact]
        public void ZeroRequiredPrintsOnceAfterEachStableLowReading()
        {
            // Unstable 0.05 does not arm it; stable 0.05 does, so stable 0.06 prints and 2 does
            // not. Stable 0 arms it again, the null after it does not disarm, and 3 prints.
            var printed = Feed(new ZeroWeightRequiredProcessor(0.05m),
                W(1m), W(0.05m, false), W(1m), W(0.05m), W(0.06m, false), W(0.06m), W(2m), null, W(0m), null, W(3m));

            Assert.Equal(new[] { 0.06m, 3m }, printed);
        }
    }
}
