/*
 * Polls a CAS CI scale over a caller-supplied stream and keeps the latest parsed reading for other
 * threads. SetStream stops any running reader thread, clears the reading, and starts a new thread
 * on the new stream. That thread sends a request, reads a line, checks fixed columns and publishes
 * a WeightInfo under m_sync. GetWeightInfo hands out a Clone of that reading, or null when there
 * is none. A timeout, a bad length or an unrecognised field clears the reading, while other stream
 * failures and end of stream end the thread.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Threading;

using JalteTo.ScaleLib.Scale;

namespace JalteTo.ScaleLib.ScalePlugins.CI
{
    /// <summary>
    /// Protocol for CAS CI series: each cycle sends a zero byte and reads one 20-character ASCII
    /// line.
    /// </summary>
    public class Scale : IScale
    {
        /// <summary>
        /// Created by SetStream; its BaseStream carries both the request byte and the reply.
        /// </summary>
        private StreamReader m_source;

        /// <summary>
        /// Checked only at the top of each cycle, so a thread blocked in ReadLine leaves through
        /// the exception caused by disposing the reader.
        /// </summary>
        private bool m_terminating;
 
        private object m_sync = new object();
        /// <summary>
        /// Null means no valid reading; written only by the reader thread and cleared by SetStream.
        /// </summary>
        private WeightInfo m_weightInfo;
        private Thread m_thread;
        /// <summary>
        /// Same error handling as the ED-H reader: bad lines clear the reading, stream failures end
        /// the thread.
        /// </summary>
        private void ThreadProc() {
            while (!m_terminating) {
                string nStr = string.Empty;
                
                try {
                    Thread.Sleep(300);
                    try {
                        // Drops leftover characters so ReadLine returns the reply to this cycle's
                        // request; once SetStream has disposed the reader this throws and the loop
                        // ends.
                        m_source.DiscardBufferedData();
                    } catch (Exception) {
                        break;
                    }
                    m_source.BaseStream.WriteByte(0);
                    nStr = m_source.ReadLine();
                } catch (TimeoutException) {
                    // A timeout clears the reading but keeps polling, whereas any other exception
                    // ends the thread.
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

                // Column layout: 0-1 status, 3-4 type, 9-16 weight, 18-19 unit.
                if (nStr.Length != 20) {
                    lock (m_sync) {
                        m_weightInfo = null;
                    }
                    continue;
                }
                
                var nInfo = new WeightInfo();
                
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
                
                // Columns 9..16 with spaces removed, so "  -1.250" becomes "-1.250" and parses as
                // -1.250 with '.' as separator whatever the machine culture.
                string nWeight = nStr.Substring(9, 8).Replace(" ", string.Empty);
                var nNumberFormatInfo = new NumberFormatInfo { NumberDecimalSeparator = "." };
                
                decimal nWeightValue;
                if (!decimal.TryParse(nWeight, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, nNumberFormatInfo, out nWeightValue)) {
                    lock (m_sync) {
                        m_weightInfo = null;
                    }
                    continue;
                }
                
                nInfo.Weight = nWeightValue;
                
                // Trimmed so a one-letter unit padded with a space, such as " g", still matches.
                switch (nStr.Substring(18, 2).Trim())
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
            return "CAS CI Серия";
        }

        public WeightInfo GetWeightInfo() {
            lock (m_sync) {
                // A Clone is returned so the caller never holds the instance the thread replaces.
                return m_weightInfo != null ? (WeightInfo)m_weightInfo.Clone() : null;
            }
        }

        public void SetStream(Stream stream) {
            if (m_thread != null) {
                m_terminating = true;
                // Disposed before joining so a blocked read or DiscardBufferedData throws and the
                // old thread exits instead of waiting on the port.
                m_source.Dispose();
                try {
                    // Waits up to 5 s for the old thread, then aborts it; any exception from
                    // joining or aborting is ignored.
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
                // A write timeout is set as well because this protocol writes a request each
                // cycle, and a blocked write would stall the reader.
                m_source.BaseStream.WriteTimeout = 200;
                m_source.BaseStream.ReadTimeout = 200;
                m_thread = new Thread(ThreadProc);
                // Reset before Start so the new thread does not see the stop request meant for the
                // old one.
                m_terminating = false;
                m_thread.Start();
            }
        }

        public Guid Id {
            get {
                // Fixed identifier for this plugin type; it must stay constant so hosts can
                // recognise it.
                return new Guid("6a9f13e8-ff98-4ed1-b334-423e8bf1d48a");
            }
        }
    }
}
