using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace Tests.ScaleLib
{
    /// <summary>
    /// A serial line as a scale plugin sees it: each write is handed to Answer, whose bytes are read
    /// back; with nothing queued, Idle may give bytes (a scale that sends on its own), else a read
    /// waits ReadTimeout (at most ReadTimeoutCap) and throws TimeoutException. After Dispose, or
    /// once AtEnd is set and the queue is read, reads give end of stream; a set ReadFailure is
    /// thrown by every read (a failing port).
    /// </summary>
    public class ScriptedStream : Stream
    {
        private readonly Queue<byte> m_input = new Queue<byte>();
        private bool m_disposed;

        public Func<byte[], string> Answer = request => null;
        public Func<string> Idle = () => null;
        public readonly List<byte> Written = new List<byte>();
        public volatile bool AtEnd;
        public volatile Exception ReadFailure;
        public int ReadTimeoutCap = int.MaxValue;

        public static byte[] Latin(string text)
        {
            return Encoding.GetEncoding("iso-8859-1").GetBytes(text);
        }

        public override int ReadTimeout { get; set; } = Timeout.Infinite;
        public override int WriteTimeout { get; set; } = Timeout.Infinite;
        public override bool CanTimeout => true;
        public override bool CanRead => true;
        public override bool CanWrite => true;
        public override bool CanSeek => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(ReadTimeout == Timeout.Infinite ? int.MaxValue / 2 : Math.Min(ReadTimeout, ReadTimeoutCap));
            lock (m_input)
            {
                while (true)
                {
                    if (ReadFailure != null) throw ReadFailure;
                    if (m_disposed || m_input.Count == 0 && AtEnd) return 0;
                    if (m_input.Count == 0) Enqueue(Idle());
                    if (m_input.Count > 0) break;
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero) throw new TimeoutException("The scale gave no answer");
                    Monitor.Wait(m_input, left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
                }
                int n = 0;
                while (n < count && m_input.Count > 0) buffer[offset + n++] = m_input.Dequeue();
                return n;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            var request = new byte[count];
            Array.Copy(buffer, offset, request, 0, count);
            lock (m_input)
            {
                if (m_disposed) throw new ObjectDisposedException("ScriptedStream");
                Written.AddRange(request);
                Enqueue(Answer(request));
                Monitor.PulseAll(m_input);
            }
        }

        private void Enqueue(string reply)
        {
            if (reply == null) return;
            foreach (var b in Latin(reply)) m_input.Enqueue(b);
        }

        protected override void Dispose(bool disposing)
        {
            lock (m_input)
            {
                m_disposed = true;
                Monitor.PulseAll(m_input);
            }
            base.Dispose(disposing);
        }

        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
