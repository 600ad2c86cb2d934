/*
 * Driver for a scale that sends text lines on its own. A background thread wakes every 300 ms,
 * drops what the reader has buffered, throws away one line and parses the next as an 18-character
 * record. A parsed record is stored under a lock, and GetWeightInfo returns a copy of it. A
 * malformed record or a timeout clears it to null. The thread ends on end of stream or any other
 * read error.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Threading;

using JalteTo.ScaleLib.Scale;

namespace JalteTo.ScaleLib.ScalePlugins.EDH
{
    public class Scale : IScale
    {
        private StreamReader m_source;

        private bool m_terminating;
 
        private object m_sync = new object();
        private WeightInfo m_weightInfo;
        private Thread m_thread;

        private void ThreadProc() {
            while (!m_terminating) {
                string nStr = string.Empty;
                
                try {
                    Thread.Sleep(300);
                    try {
                        m_source.DiscardBufferedData();
                    } catch (Exception) {
                        // If the reader cannot discard, for example after SetStream disposed it,
                        // the thread ends.
                        break;
                    }
                    // Discarding can cut a line in two, so the next ReadLine may return only its
                    // tail; that line is dropped and the following one is parsed.
                    m_source.ReadLine();
                    nStr = m_source.ReadLine();
                } catch (TimeoutException) {
                    lock (m_sync) {
                        m_weightInfo = null;
                    }
                    continue;
                } catch (Exception) {
                    lock (m_sync) {
                        m_weightInfo = null;
                    }
                    break;
                }

                // End of stream: the scale is gone, and so is its reading.
                if (nStr == null) {
                    lock (m_sync) {
                        m_weightInfo = null;
                    }
                    return;
                }

                // Only 18-character lines are parsed; ReadLine strips the line terminator, so it
                // is not counted.
                if (nStr.Length != 18) {
                    lock (m_sync) {
                        m_weightInfo = null;
                    }
                    continue;
                }
                
                var nInfo = new WeightInfo();
                
                // Characters 0–1 hold the state (OL, ST, US) and 3–4 the type (NT or GS). Seven
                // characters from index 8 hold the signed weight and four from index 14 the unit.
                // For example, "ST" and "NT" give a stable net reading.
                switch (nStr.Substring(0, 2)) {
                case "OL":
                    nInfo.StableState = StableState.Overload;
                    break;
                case "ST":
                    nInfo.StableState = StableState.Stable;
                    break;
                case "US":
                    nInfo.StableState = StableState.Unstable;
                    break;
                default:
                    lock (m_sync) {
                        m_weightInfo = null;
                    }
                    continue;
                }

                switch (nStr.Substring(3, 2))
                {
                case "NT":
                    nInfo.WeightType = WeightType.Net;
                    break;
                case "GS":
                    nInfo.WeightType = WeightType.Gross;
                    break;
                default:
                    lock (m_sync) {
                        m_weightInfo = null;
                    }
                    continue;
                }
                
                // Spaces are removed before parsing; a leading '-' gives a negative weight.
                string nWeight = nStr.Substring(8, 7).Replace(" ", string.Empty);
                var nNumberFormatInfo = new NumberFormatInfo { NumberDecimalSeparator = "." };
                
                decimal nWeightValue;
                if (!decimal.TryParse(nWeight, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, nNumberFormatInfo, out nWeightValue)) {
                    lock (m_sync) {
                        m_weightInfo = null;
                    }
                    continue;
                }
                
                nInfo.Weight = nWeightValue;
                
                // The unit is trimmed but matched case-sensitively, so "KG" clears the reading.
                switch (nStr.Substring(14, 4).Trim())
                {
                case "g":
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
            return "CAS ED-H";
        }

        public WeightInfo GetWeightInfo() {
            lock (m_sync) {
                return m_weightInfo != null ? (WeightInfo)m_weightInfo.Clone() : null;
            }
        }

        public void SetStream(Stream stream) {
            // The flag is set before the reader is disposed, so the blocked read fails and the
            // loop stops. The thread gets 5 s before it is aborted, and any error from this is
            // ignored.
            if (m_thread != null) {
                m_terminating = true;
                m_source.Dispose();
                try {
                    if (!m_thread.Join(5000)) {
                        m_thread.Abort();
                    }
                }
                catch(Exception) {
                    
                }
            }

            lock (m_sync) {
                m_weightInfo = null;
            }

            if (stream != null) {
                m_source = new StreamReader(stream, Encoding.ASCII);
                // Reads time out after 200 ms; each timeout clears the reading and the loop tries
                // again.
                m_source.BaseStream.ReadTimeout = 200;
                m_thread = new Thread(ThreadProc);
                m_terminating = false;
                m_thread.Start();
            }
        }

        public Guid Id {
            get {
                return new Guid("{fa329452-eda2-4022-8f1b-cc8a464cf4eb}");
            }
        }
    }
}
