/*
 * Carries one scanned line, without its line ending, to Scanned handlers.
 */
using System;

namespace JalteTo.Intermec.Scanner
{
    public class ScannerEventArgs : EventArgs
    {
        public readonly string Data;

        public ScannerEventArgs(string data)
        {
            Data = data;
        }
    }
}
