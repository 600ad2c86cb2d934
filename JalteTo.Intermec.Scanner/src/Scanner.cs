/*
 * Assembles newline-terminated barcode reads from a port into Scanned events, buffering partial
 * lines across reads.
 */
using JalteTo.Logs;
using System;
using System.Text;

namespace JalteTo.Intermec.Scanner
{
    public class Scanner : PortDevice
    {
        const int AccumulateStringMaxLen = 10000;

        private string m_accumulateStr = string.Empty;

        public event EventHandler<ScannerEventArgs> Scanned;

        public Scanner(string portName) : base(portName)
        {

        }

        protected override void OnBytesReaded(byte[] data, int offset, int len)
        {
            // ASCII decoding turns bytes above 127 into '?'.
            m_accumulateStr += Encoding.ASCII.GetString(data, offset, len);

            int index = m_accumulateStr.IndexOf('\n');
            while (index != -1)
            {
                // For a buffer "AB\r\nC", index is 3, so "AB" is raised with the carriage return
                // removed and "C" waits for its newline.
                var res = m_accumulateStr.Substring(0, index).Replace("\r", string.Empty);
                m_accumulateStr = m_accumulateStr.Remove(0, index + 1);
                Scanned?.Invoke(this, new ScannerEventArgs(res));
                index = m_accumulateStr.IndexOf('\n');
            }

            // Only text with no newline remains here, and past 10000 characters it is discarded.
            if (m_accumulateStr.Length > AccumulateStringMaxLen)
            {
                Logger.Warning("Accumulate string has exceed Lenght limit");
                m_accumulateStr = string.Empty;
            }

        }
    }
}
