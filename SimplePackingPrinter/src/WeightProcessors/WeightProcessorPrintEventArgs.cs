/*
 * Carries the WeightInfo that made a weight processor raise its Print event.
 */
using System;
using JalteTo.ScaleLib.Scale;

namespace SimplePackingPrinter.WeightProcessors
{
    class WeightProcessorPrintEventArgs:EventArgs
    {
        public readonly WeightInfo Weight;

        public WeightProcessorPrintEventArgs(WeightInfo inf)
        {
            Weight = inf;
        }
    }
}
