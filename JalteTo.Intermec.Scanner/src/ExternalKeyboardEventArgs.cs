/*
 * Carries one raw byte read from an external keyboard port.
 */
using System;

namespace JalteTo.Intermec.Scanner
{
    public class ExternalKeyboardEventArgs : EventArgs
    {
        public readonly byte Key;

        public ExternalKeyboardEventArgs(byte b)
        {
            Key = b;
        }
    }
}
