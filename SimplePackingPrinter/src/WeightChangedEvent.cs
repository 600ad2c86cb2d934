/*
 * Wraps a scale WeightInfo as an IEvent so that a weight reading can be passed as a GUI event.
 */
using JalteTo.Intermec.Gui.Events;
using JalteTo.ScaleLib.Scale;

namespace SimplePackingPrinter
{
    class WeightChangedEvent:IEvent
    {
        public readonly WeightInfo WeightInfo;

        public WeightChangedEvent(WeightInfo weightInfo)
        {
            WeightInfo = weightInfo;
        }
    }
}
