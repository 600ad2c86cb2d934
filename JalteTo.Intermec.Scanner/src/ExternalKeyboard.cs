/*
 * Turns raw bytes from a port into key events: each byte in the received range raises one
 * ExternalKeyEvent, in order, on the port's reader thread.
 */
using System;
using System.Linq;

namespace JalteTo.Intermec.Scanner
{
    public class ExternalKeyboard : PortDevice
    {
        public event EventHandler<ExternalKeyboardEventArgs> ExternalKeyEvent;

        public ExternalKeyboard(string portName) : base(portName)
        {
        }

        protected override void OnBytesReaded(byte[] data, int offset, int len)
        {
            foreach (var d in data.Skip(offset).Take(len))
            {
                ExternalKeyEvent?.Invoke(this, new ExternalKeyboardEventArgs(d));
            }
        }
    }
}
