/*
 * Reads lines a scale sends without being asked: a background thread, every 300 ms, empties the
 * reader's buffer, drops the next line and parses the one after it as a 20-character record of
 * stability, net or gross type, signed weight and unit. Each result, or null on any failure, goes
 * into m_weightInfo under m_sync, where GetWeightInfo reads it. The thread never writes to the
 * scale. SetStream starts reading a stream and, if called again, stops the old thread first; the
 * thread also ends on end of stream or on any error other than a timeout.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using JalteTo.ScaleLib.Scale;
using JalteTo.Logs;

namespace JalteTo.ScaleLib.ScalePlugins.BW_Cont
{
    public class Scale : IScale
    {
        #region private 

        /// <summary>
        /// Lock for m_weightInfo, written by the thread and read by GetWeightInfo.
        /// </summary>
        private readonly object m_sync = new object();
        StreamReader m_source = null;
        bool m_terminating = false;
        /// <summary>
        /// Latest reading or null; replaced by a new object each cycle.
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
                    Thread.Sleep(300);
                    
                    try
                    {
                          // Drops characters the reader read ahead in earlier cycles; a failure
                          // here, such as on a disposed reader, is logged and ends the thread.
                          m_source.DiscardBufferedData();
                    }
                    catch (Exception x)
                    {
                        JalteTo.Logs.Logger.Error(x);
                        break;
                    }
                    // без паузы весы не очень хорошо работают, рекомендуют делать паузу между сообщениями порядка 200-300 мсек

                    m_source.ReadLine(); // это наверное колличество ошибок, выданных ранее, чтобы эти «старые» ошибки перворазово прочитать, выкидываем
                    // The line before this one is discarded unread and only this one is parsed;
                    // each of the two reads is bounded by the 200 ms ReadTimeout.
                    rawText = m_source.ReadLine(); // этот запрос на весы отправлять не требуется, т.к. передача данных идет постоянно
                }

                catch (TimeoutException)
                {
                    // Весы не отвечают
                    lock (m_sync)
                    {
                        // A timeout clears the reading, but reading continues.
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
                    // Any other exception ends the thread until SetStream is called again.
                    Logger.Error(x);
                    break;
                }
                
                // End of stream means the scale is gone; the thread exits and clears the last
                // reading.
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
                    // Only 20-character lines, counted without the line end, are parsed; others
                    // are logged and clear the reading.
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
                        // Chars 0-1 give the state; an unknown pair is logged and clears the
                        // reading, and the continue restarts the while loop.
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
                            Logger.Error(String.Format("Invalid stable flag \"{0}\"", rawText.Substring(0, 2)));
                            lock (m_sync)
                            {
                                m_weightInfo = null;
                            }
                            continue;
                    }

                    // Нетто/брутто
                    switch (rawText.Substring(3, 2))
                    {
                        // Chars 3-4: NT is net, GS gross; anything else is logged and clears the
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
                    decimal newWeight;
                    // The weight field carries its own sign, so a negative net weight after taring
                    // parses too.
                    String stringDataWeight = rawText.Substring(9, 8).Replace(" ", String.Empty);
                    // Chars 9-16 with spaces removed, parsed with '.' as the separator whatever
                    // the culture; e.g. '  -0.500' gives -0.500.
                    System.Globalization.NumberFormatInfo numberFormatInfo = new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = "." };
                    if (!decimal.TryParse(
                         stringDataWeight
                        , System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign, numberFormatInfo, out newWeight))
                    {
                        // A failed parse clears the reading and nothing is published this cycle.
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
                            // Chars 18-19, trimmed and compared case-sensitively; e.g. 'kg' means
                            // kilograms, 'KG' is rejected.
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
                                // An unknown unit is logged and clears the reading.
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
                            // Each parsed record is stored as is; callers get it through Clone in
                            // GetWeightInfo.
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
            return "CAS BW Серия (F-2-1)";
        }

        public WeightInfo GetWeightInfo()
        {
            lock (m_sync)
            {
                // Clone of the current reading, or null, read under the lock the thread writes
                // with.
                return (WeightInfo)m_weightInfo?.Clone();
            }
        }

        public void SetStream(Stream stream)
        {
            // Обрабатываем предыдущий поток
            if (m_thread != null)
            {
                // Disposing the reader after setting the flag makes a pending read fail, so the
                // thread leaves through an exception branch.
                m_terminating = true;
                m_source.Dispose(); // обязательно раньше чем Thread
                // ждем пока поток закончит работу
                try
                {
                    // Up to 5 s for the thread to end; Abort is the fallback, and an exception
                    // from either is logged.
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
                // The old reading is dropped even when stream is null and no thread follows.
                m_weightInfo = null;
            }

            // запускаем новый поток
            if (stream != null)
            {
                m_source = new StreamReader(stream, Encoding.ASCII);
                m_source.BaseStream.WriteTimeout = 200;
                // 200 ms per read; the class never writes, so only ReadTimeout bounds the thread's
                // waits.
                m_source.BaseStream.ReadTimeout = 200;

                m_thread = new Thread(ThreadProc);
                m_thread.Name = "BW (cont) scale thread";
                // Reset before Start, since the stop above set it.
                m_terminating = false;
                m_thread.Start();
            }
        }

        public Guid Id
        {
            get
            {
                // Fixed Guid for this plugin, distinct from the other plugins' ids.
                return new Guid("A6E7E583-A1FD-461B-A8F8-0E023E5105C9");
            }
        }

        #endregion
    }
}
