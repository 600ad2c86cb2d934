using JalteTo.Intermec.Gui.Events;

namespace SimplePackingPrinter
{
    /// <summary>
    /// A scanned code passed through the GUI event loop.
    /// </summary>
    public class ScannerEvent : IEvent
    {
        public readonly string Data;

        public ScannerEvent(string data)
        {
            Data = data;
        }
    }
}
