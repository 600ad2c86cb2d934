/*
 * Driver for a scale polled with a one-byte request every 200 ms. Each reply is a 5-byte binary
 * frame, read in full and decoded into stability, type and a signed weight. The result is stored
 * under a lock as a copy, and GetWeightInfo returns a further copy. A timeout or read error clears
 * the stored reading.
 */
using System;
using System.IO;
using System.Threading;
using JalteTo.Logs;
using JalteTo.ScaleLib.Scale;

namespace JalteTo.ScaleLib.ScalePlugins.MassaK
{
    public class Scale : IScale
    {
        private Stream m_source;

        bool m_terminating;

        object m_sync = new object();
        private WeightInfo m_weightInfo;

        private Thread m_thread;

        public string GetFriendlyName() {
            return "MASSA-K";
        }

        public WeightInfo GetWeightInfo() {
            lock(m_sync) {
                return m_weightInfo != null ? (WeightInfo) m_weightInfo.Clone() : null;
            }
        }

        private void ThreadProc() {
            Logger.Trace("Massa-K plugin. Thread started");

            var nArr = new byte[5];
            // A single instance is reused each cycle and a copy of it is published, so a reader
            // never sees it half updated.
            var nInfo = new WeightInfo();
            // The unit is set once and no frame changes it.
            nInfo.WeightUnit = WeightUnit.g;

            while (!m_terminating)
            {
                try
                {
                    Thread.Sleep(200);
                    m_source.WriteByte(0x4a);
                    m_source.Flush();
                }
                catch (Exception ex) {
                    Logger.Error(ex.Message);
                }
                
                try
                {
                    // A single Read may return fewer than 5 bytes, so it reads on until all 5 are
                    // in; 0 bytes means the stream has ended.
                    for (var nRead = 0; nRead < nArr.Length; ) {
                        var n = m_source.Read(nArr, nRead, nArr.Length - nRead);
                        if (n == 0) throw new EndOfStreamException();
                        nRead += n;
                    }
                }
                catch (TimeoutException)
                {
                    Logger.Error("Massa-K plugin. Timeout");
                    lock (m_sync) {
                        m_weightInfo = null;
                    }
                    continue;
                }
                catch (Exception ex)
                {
                    // The stream was closed by SetStream, has ended or failed.
                    Logger.Error(ex.Message);
                    lock (m_sync) {
                        m_weightInfo = null;
                    }
                    continue;
                }
                
                // In byte 0, bit 0x80 set means stable and bit 0x10 set means gross, else net.
                // Bytes 2–3 are an unsigned 16-bit value in the host's byte order. Bit 0x80 of
                // byte 4 makes it negative.
                nInfo.StableState = ((nArr[0] & 0x80) == 0x80 ? StableState.Stable : StableState.Unstable);
                nInfo.WeightType = ((nArr[0]&0x10) == 0x10 ? WeightType.Gross : WeightType.Net);
                
                decimal nWeight = BitConverter.ToUInt16(nArr, 2);
                if ((nArr[4] & 0x80) == 0x80) nWeight *= -1;
                
                // Byte 1 scales the raw value by 0.1, 10 or 100 for codes 1, 4 and 5; other codes
                // leave it as is. For example, raw 1234 with code 1 gives 123.4, and the division
                // below stores 0.1234.
                switch(nArr[1]) {
                case 1:
                    nWeight = nWeight * 0.1m;
                    break;
                case 4:
                    nWeight = nWeight * 10;
                    break;
                case 5:
                    nWeight = nWeight * 100;
                    break;
                }
                
                nInfo.Weight = nWeight / 1000m;

                lock (m_sync) {
                    m_weightInfo = (WeightInfo)nInfo.Clone();
                }
            }
        }

        public void SetStream(System.IO.Stream stream) {
            if (m_thread != null) {
                // The flag is set before the stream is disposed, so the blocked read throws and
                // the loop stops. The thread gets 5 s before it is aborted.
                m_terminating = true;
                m_source.Dispose();
                try {
                    if (!m_thread.Join(5000)) {
                        m_thread.Abort();
                    }
                }
                catch(Exception ex) {
                    Logger.Error(ex.Message);
                }          
            }

            lock (m_sync) {
                m_weightInfo = null;    
            }
            
            if (stream != null) {
                m_source = stream;
                // Replies must arrive within one second or the cycle counts as a timeout.
                m_source.ReadTimeout = 1000;
                m_thread = new Thread(ThreadProc);
                m_terminating = false;
                m_thread.Start();
            }
        }

        public Guid Id
        {
            get { return new Guid("{3EB21E53-6A9B-4475-962E-BE7A61271824}"); }
        }
    }
}
