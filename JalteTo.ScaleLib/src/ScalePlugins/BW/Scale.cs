/*
 * Polls a scale over a stream on a background thread, sending a one-byte request every 300 ms and
 * parsing the 20-character line it answers with into stability, net or gross type, signed weight
 * and unit. The thread stores each parsed WeightInfo, or null on any failure, in m_weightInfo
 * under m_sync, where GetWeightInfo reads it. SetStream starts polling on a stream and, when
 * called again, stops the old thread first; the thread also ends by itself on end of stream or on
 * any error other than a timeout.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using JalteTo.ScaleLib.Scale;
using JalteTo.Logs;

namespace JalteTo.ScaleLib.ScalePlugins.BW
{
    public class Scale : IScale
    {
        #region private 

        /// <summary>
        /// Lock shared by the polling thread's writes and GetWeightInfo's reads of m_weightInfo.
        /// </summary>
        private readonly object m_sync = new object();
        StreamReader m_source = null;
        bool m_terminating = false;
        /// <summary>
        /// Latest reading or null; each cycle stores a new object, so a published one is not
        /// changed later.
        /// </summary>
        private WeightInfo m_weightInfo = null;
        private Thread m_thread = null;
              
        /// <summary>
        /// Фоновый поток
        /// </summary>
        private void ThreadProc()
        {
            // Работаем пока весы включены и пока не установлен флаг terminate
            while (!m_terminating)
            {
                string rawText = String.Empty;

                #region ReadStream
                
                try
                {
                    Thread.Sleep(300); // без паузы весы не очень хорошо работают, рекомендуют делать паузу между сообщениями порядка 200-300 мсек
                    // запрашиваем весы на получения вскго веса - сообщение "D"
                    m_source.BaseStream.WriteByte(68);
                    // ReadLine strips the line end, so the length check below counts only the
                    // record's own characters.
                    rawText = m_source.ReadLine();
                }

                catch (TimeoutException)
                {
                    // Весы не отвечают
                    lock (m_sync)
                    {
                        // A timeout clears the reading at once, but polling goes on.
                        m_weightInfo = null;
                    }
                    Logger.Error("Timeout reading");
                    continue;
                }

                catch (Exception x)
                {
                    lock (m_sync)
                    {
                        m_weightInfo = null;
                    }
                    Logger.Error(x);
                    // Any other exception, such as from the reader disposed by SetStream, ends the
                    // thread; polling resumes only after SetStream is called again.
                    break;
                }
                
                // End of stream is taken as the scale being disconnected; the thread ends and the
                // last reading is cleared.
                if (rawText == null)
                {
                    // скорее всего весы отключились
                    lock (m_sync)
                    {
                        m_weightInfo = null;
                    }
                    return;
                }
                #endregion

                // парсим строку
                if (rawText != null && rawText.Length != 20)
                {
                    // Only 20-character lines are parsed; e.g. a 19-character line is logged and
                    // the reading cleared.
                    lock (m_sync)
                    {
                        m_weightInfo = null;
                    }
                    Logger.Error(String.Format("Incorrect data format {0}", rawText));
                }
                else
                {
                    
                    WeightInfo wi = new WeightInfo();

                    // Стабильность
                    switch (rawText.Substring(0, 2))
                    {
                        // Chars 0-1 hold the state; an unknown pair clears the reading, and the
                        // continue restarts the while loop.
                        case "OL":
                            wi.StableState = JalteTo.ScaleLib.Scale.StableState.Overload;
                            break;
                        case "ST":
                            wi.StableState = JalteTo.ScaleLib.Scale.StableState.Stable;
                            break;
                        case "US":
                            wi.StableState = JalteTo.ScaleLib.Scale.StableState.Unstable;
                            break;
                        default:
                            lock (m_sync)
                            {
                                m_weightInfo = null;
                            }
                            continue;
                    }

                    // Нетто/брутто
                    switch (rawText.Substring(3, 2))
                    {
                        // Chars 3-4 give net or gross; anything else is logged and clears the
                        // reading.
                        case "NT":
                            wi.WeightType = JalteTo.ScaleLib.Scale.WeightType.Net;
                            break;
                        case "GS":
                            wi.WeightType = JalteTo.ScaleLib.Scale.WeightType.Gross;
                            break;
                        default:
                            Logger.Error(String.Format("Invalid weight type flag \"{0}\"", rawText.Substring(3, 2)));
                            lock (m_sync)
                            {
                                m_weightInfo = null;
                            }
                            continue;
                    }
                    
                    // Вес
                    String stringDataWeight = rawText.Substring(9, 8).Replace(" ", String.Empty);
                    // Chars 9-16 hold the weight with its own sign; spaces are removed and the
                    // fixed '.' separator keeps parsing culture-independent, e.g. '  -1.250' gives
                    // -1.250.
                    System.Globalization.NumberFormatInfo numberFormatInfo = new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = "." };
                    decimal newWeight;
                    if (!decimal.TryParse(
                         stringDataWeight
                        , System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign, numberFormatInfo, out newWeight))
                    {
                        // A failed parse clears the reading; the thread keeps polling.
                        Logger.Error(String.Format("Invalid weight \"{0}\"", rawText.Substring(8, 8)));
                        lock (m_sync)
                        {
                            m_weightInfo = null;
                        }
                    }
                    else
                    {
                        wi.Weight = newWeight;
                        // Единица измерения
                        switch (rawText.Substring(18, 2).Trim())
                        {
                            // Chars 18-19, trimmed and matched case-sensitively, so e.g. 'KG' is
                            // rejected.
                            case "g":
                                wi.WeightUnit = JalteTo.ScaleLib.Scale.WeightUnit.g;
                                break;
                            case "kg":
                                wi.WeightUnit = JalteTo.ScaleLib.Scale.WeightUnit.kg;
                                break;
                            case "lb":
                                wi.WeightUnit = JalteTo.ScaleLib.Scale.WeightUnit.lb;
                                break;
                            case "oz":
                                wi.WeightUnit = JalteTo.ScaleLib.Scale.WeightUnit.oz;
                                break;
                            default:
                                // An unknown unit is logged, clears the reading and skips
                                // publishing.
                                Logger.Error(String.Format("Invalid weight unit flag \"{0}\"", rawText.Substring(16, 4)));
                                lock (m_sync)
                                {
                                    m_weightInfo = null;
                                }
                                continue;
                        }

                        // инициализируем состояние весами
                        lock (m_sync)
                        {
                            // Stored as is; GetWeightInfo hands callers a Clone, not this object.
                            m_weightInfo = wi;
                        }
                    }
                }
            }
        }
        #endregion

        #region IScale Members

        public string GetFriendlyName()
        {
            return "CAS BW Серия (F-2-3)";
        }

        public WeightInfo GetWeightInfo()
        {
            lock (m_sync)
            {
                // Clone of the current reading, or null, taken under the thread's lock.
                return (WeightInfo)m_weightInfo?.Clone();
            }
        }

        public void SetStream(Stream stream)
        {
            // Обрабатываем предыдущий поток
            if (m_thread != null)
            {
                // Setting the flag and then disposing the reader makes a blocked ReadLine fail, so
                // the thread leaves through its exception branch.
                m_terminating = true;
                m_source.Dispose(); // обязательно раньше чем Thread
                // ждем пока поток закончит работу
                try
                {
                    // Waits up to 5 s, then Abort; an exception from either is only logged.
                    if (!m_thread.Join(5000)) // 5 sec
                    {
                        m_thread.Abort();
                    }
                }
                catch (Exception x)
                {
                    Logger.Error(x);
                }
            }

            lock (m_sync)
            {
                // Drops the old stream's reading, also when stream is null and polling just stops.
                m_weightInfo = null;
            }

            // запускаем новый поток
            if (stream != null)
            {
                m_source = new StreamReader(stream, Encoding.ASCII);
                m_source.BaseStream.WriteTimeout = 200;
                // Both timeouts are 200 ms, shorter than the 300 ms pause between requests;
                // setting them throws on a stream without timeout support.
                m_source.BaseStream.ReadTimeout = 200;

                m_thread = new Thread(ThreadProc);
                m_thread.Name = "BW (req) scale thread";
                // Cleared before Start, as stopping the previous thread left it set.
                m_terminating = false;
                m_thread.Start();
            }
        }

        public Guid Id
        {
            get
            {
                return new Guid("b24b987e-1224-46bb-85ff-95df168e1059");
            }
        }

        #endregion
    }
}
