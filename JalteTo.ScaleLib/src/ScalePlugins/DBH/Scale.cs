/*
 * Driver for a scale that answers on request. A background thread sends a status query and, once
 * the scale acknowledges, asks for the weight and reads a fixed 15-byte ASCII frame. The parsed
 * frame is stored under a lock, and GetWeightInfo returns a copy of it. A bad frame or a
 * non-timeout error clears the stored reading to null, while brief timeouts leave the last one in
 * place.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Threading;
using JalteTo.Logs;
using JalteTo.ScaleLib.Scale;

namespace JalteTo.ScaleLib.ScalePlugins.DBH
{
    public class Scale : IScale
    {
        private StreamReader m_source;

        private bool m_terminating;
 
        private object m_sync = new object();
        private WeightInfo m_weightInfo;
        private Thread m_thread;
        private void ThreadProc() {

            // Counts timeouts in a row; every complete frame resets it.
            int nTryCount = 0;
            var nArr = new byte[15];
            
            while (!m_terminating) {
                string nStr = string.Empty;
                // Records each step so the error log shows how far the exchange got.
                var nLog = new StringBuilder();

                try {
                    nLog.Append("Discard buffer data...");
                    m_source.DiscardBufferedData();
                    nLog.AppendLine("ok");
                    
                    nLog.Append("Request scale status...");
                    m_source.BaseStream.WriteByte(0x05);
                    m_source.BaseStream.Flush();
                    nLog.AppendLine("ok");

                    nLog.Append("Reading scale status...");
                    var nStatus = m_source.BaseStream.ReadByte();
                    nLog.AppendLine(string.Format("ok, status {0}", nStatus));
                    // Any status byte other than 0x06 waits a second and starts the exchange over.
                    if (nStatus != 0x06) {
                        Thread.Sleep(1000);
                        continue;
                    }

                    nLog.Append("Request current weight...");
                    m_source.BaseStream.WriteByte(0x11);
                    m_source.BaseStream.Flush();

                    int nReadResult = 0;
                    // Loops until all 15 bytes arrive, since a serial Read can return fewer; a
                    // timeout mid-frame restarts the whole exchange, and 0 bytes means the stream
                    // has ended.
                    while (nReadResult < nArr.Length) {
                        var nRead = m_source.BaseStream.Read(nArr, nReadResult, nArr.Length - nReadResult);
                        if (nRead == 0) {
                            throw new EndOfStreamException();
                        }
                        nReadResult += nRead;
                    }

                    nStr = Encoding.ASCII.GetString(nArr);
                    nTryCount = 0;
                } catch (TimeoutException) {
                    // The error is logged and the reading cleared only after more than 100
                    // timeouts in a row. That is about 20 seconds if each is a 200 ms read
                    // timeout; shorter gaps keep the last reading.
                    if (++nTryCount > 100)
                    {
                        nTryCount = 0;
                        Logger.Error(nLog.ToString());
                        lock (m_sync) {
                            m_weightInfo = null;
                        }
                    }
                    continue;
                } catch (Exception ex) {
                    nLog.Append(string.Format("\r\n{0} - {1}", ex.GetType().Name, ex.Message));
                    Logger.Error(nLog.ToString());

                    lock (m_sync) {
                        m_weightInfo = null;
                    }
                    continue;
                }
                
                var nInfo = new WeightInfo();
                
                // Index 2 of the frame gives the state, index 3 the sign, indexes 4 to 9 the
                // weight and 10 to 11 the unit. For example, 'S' at 2, '-' at 3, "  1.25" at 4 and
                // "kg" at 10 yield a stable reading of -1.25 kg.
                switch (nStr[2]) {
                case 'L':
                case 'O':
                    nInfo.StableState = StableState.Overload;
                    break;
                case 'S':
                    nInfo.StableState = StableState.Stable;
                    break;
                case 'U':
                    nInfo.StableState = StableState.Unstable;
                    break;
                default:
                    lock (m_sync) {
                        m_weightInfo = null;
                    }
                    continue;
                }

                // No net or gross flag is read from this frame, so the type is always Unknown.
                nInfo.WeightType = WeightType.Unknown;
                
                var nWeight = nStr.Substring(4, 6).Replace(" ", string.Empty);
                var nNumberFormatInfo = new NumberFormatInfo ();
                nNumberFormatInfo.NumberDecimalSeparator = ".";
                
                decimal nWeightValue;
                // The number itself may not carry a sign, since the sign comes from index 3; an
                // unparsable value clears the reading.
                if (!decimal.TryParse(nWeight, NumberStyles.AllowDecimalPoint, nNumberFormatInfo, out nWeightValue)) {
                    lock (m_sync) {
                        m_weightInfo = null;
                    }
                    continue;
                }

                if (nStr[3] == '-') {
                    nWeightValue *= -1;
                }
                nInfo.Weight = nWeightValue;
                
                // Units are trimmed and lowercased first, so "KG" and "kg" both match, and "gr"
                // counts as grams.
                switch (nStr.Substring(10, 2).Trim().ToLower())
                {
                case "g":
                case "gr":
                    nInfo.WeightUnit = WeightUnit.g;
                    break;
                case "kg":
                    nInfo.WeightUnit = WeightUnit.kg;
                    break;
                case "lb":
                    nInfo.WeightUnit = WeightUnit.lb;
                    break;
                case "oz":
                    nInfo.WeightUnit = WeightUnit.oz;
                    break;
                default:
                    lock (m_sync) {
                        m_weightInfo = null;
                    }
                    continue;
                }

                lock (m_sync) {
                    m_weightInfo = nInfo;
                }
            }
        }

        public string GetFriendlyName() {
            return "CAS DB-1H/AD";
        }

        public WeightInfo GetWeightInfo() {
            lock (m_sync) {
                return (WeightInfo)m_weightInfo?.Clone();
            }
        }

        public void SetStream(Stream stream) {
            // Setting the flag before disposing the reader lets the thread leave its loop after
            // the read that the disposal breaks. The thread gets 5 s to end before it is aborted.
            if (m_thread != null) {
                m_terminating = true;
                m_source.Dispose();
                try {
                    if (!m_thread.Join(5000)) {
                        m_thread.Abort();      
                    }
                }
                catch(Exception ex) {
                    Logger.Error(Logger.FormatException(ex));
                }
            }

            lock (m_sync) {
                m_weightInfo = null;
            }

            if (stream != null) {
                m_source = new StreamReader(stream, Encoding.ASCII);
                // Reads give up after 200 ms, which raises the TimeoutException counted in the
                // loop.
                m_source.BaseStream.ReadTimeout = 200;
                m_thread = new Thread(ThreadProc);
                m_thread.Name = "DBH/AD scale";
                m_terminating = false;
                m_thread.Start();
            }
        }

        public Guid Id {
            get {
                return new Guid("{d63c6e68-b9c9-4fe3-be1f-f2251814df2d}");
            }
        }
    }
}
