/*
 * Appends each message as a CRLF-terminated line to a named file, deleting the file first once it
 * grows past one mebibyte so it starts again empty. Any exception while writing is swallowed, so
 * logging never throws back to the caller.
 */
using System;
using System.IO;

namespace JalteTo.Logs
{
    public class FileLogger : ILogger
    {
        private readonly string m_fileName;
        private readonly object m_syncObject = new object();

        public FileLogger(string fileName)
        {
            m_fileName = fileName;
        }

        private void OutMessageUnsafe(Logger.MessageType messageType, string message)
        {
            lock (m_syncObject)
            {
                var f = new FileInfo(m_fileName);
                // Size is checked before the append, so the file can end slightly above 1,048,576
                // bytes until the next call deletes it.
                if (f.Exists && f.Length > 1024*1024)
                {
                    f.Delete();
                }

                using (StreamWriter stream = f.AppendText())
                {
                    stream.Write(message + "\r\n");
                }
            }
        }

        public void OutMessage(Logger.MessageType messageType, string message)
        {
            try
            {
                OutMessageUnsafe(messageType, message);
            }
            catch (Exception)
            {
                // Do nothing
            }
            
        }
    }
}
