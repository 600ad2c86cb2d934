/*
 * An exception that carries the printer State at the time of failure, with or without a message,
 * so handlers can inspect it.
 */
using System;
using Intermec.Printer;

namespace SimplePackingPrinter.Print
{
    [Serializable]
    public class PrintException : Exception
    {
        public readonly State PrintState;

        public PrintException(State printState)
        {
            this.PrintState = printState;
        }

        public PrintException(State printState, string message) : base(message)
        {
            this.PrintState = printState;
        }
    }
}
