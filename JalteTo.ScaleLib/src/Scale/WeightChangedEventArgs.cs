/*
 * Carries the new reading, which can be null when a scale stops reporting.
 */
using System;

namespace JalteTo.ScaleLib.Scale
{
    public class WeightChangedEventArgs : EventArgs {
        public readonly WeightInfo WeightInfo;

        public WeightChangedEventArgs(WeightInfo info) {
            WeightInfo = info;
        }
    }
}
