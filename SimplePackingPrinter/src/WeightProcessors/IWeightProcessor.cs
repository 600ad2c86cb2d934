using System;
using JalteTo.ScaleLib;

namespace SimplePackingPrinter.WeightProcessors
{
    internal interface IWeightProcessor
    {
        JalteTo.ScaleLib.Scale.WeightInfo Weight { get; }

        /// <summary>
        /// Raised when collected readings should trigger a label print.
        /// </summary>
        event EventHandler<WeightProcessorPrintEventArgs> Print;

        /// <summary>
        /// Feeds one scale reading into the processor.
        /// </summary>
        void AddWegith(JalteTo.ScaleLib.Scale.WeightInfo weightInfo);
    }
}
