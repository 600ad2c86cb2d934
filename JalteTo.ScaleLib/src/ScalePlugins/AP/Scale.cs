/*
 * Polls a scale over a stream on a background thread and keeps its latest reading for callers.
 * Each cycle asks for a status byte and, only when that byte is 6, asks for a 15-byte ASCII
 * record, which is parsed into stability, signed weight and unit. The thread stores a new
 * WeightInfo, or null on failure, in m_weightInfo under m_sync, and GetWeightInfo reads it under
 * the same lock. SetStream starts polling; calling it again stops the running thread before
 * starting one on the new stream.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using JalteTo.ScaleLib.Scale;
using JalteTo.Logs;

namespace JalteTo.ScaleLib.ScalePlugins.AP
{
    public class Scale : IScale
    {
        #region private 

        /// <summary>
        /// Guards m_weightInfo, which the polling thread writes and GetWeightInfo reads from other
        /// threads.
        /// </summary>
        private object m_sync = new object();
        StreamReader m_source = null;
        /// <summary>
        /// Checked only at the top of each cycle, so SetStream also disposes the reader to make a
        /// blocked read fail and let the loop reach the check.
        /// </summary>
        bool m_terminating = false;
        /// <summary>
        /// Latest parsed reading, or null when the last cycle gave no usable record.
        /// </summary>
        private WeightInfo m_weightInfo = null;
        private Thread m_thread = null;
        /// <summary>
        /// Kept across polls to mark an Unstable reading Stable when the value repeats; it starts at
        /// 0, so a first reading of 0 counts as repeated.
        /// </summary>
        private decimal prevWeight = 0;

        /// <summary>
        /// Фоновый поток
        /// </summary>
        private void ThreadProc()
        {
            // Counts timeouts in a row; reset when a full record arrives or when the limit below
            // is passed.
            int timeoutCount = 0;

            byte[] buffer = new byte[15];
            // Работаем пока весы включены и пока не установлен флаг terminate
            while (!m_terminating)
            {
                string rawText = String.Empty;

                #region ReadStream
                // Records each step of the current cycle, so a failure log shows how far the
                // exchange got.
                StringBuilder debugText = new StringBuilder();

                try
                {

                    Thread.Sleep(50); // без паузы весы не очень хорошо работают, рекомендуют делать паузу между сообщениями порядка 200-300 мсек

                    debugText.Append("Discard buffer data...");
                    // Empties the reader's own buffer; the reads below go to BaseStream directly
                    // and bypass the reader.
                    m_source.DiscardBufferedData();
                    debugText.AppendLine("ok");

                    debugText.Append("Request scale status...");
                    m_source.BaseStream.WriteByte(5);
                    m_source.BaseStream.Flush();
                    debugText.AppendLine("ok");

                    debugText.Append("Reading scale status...");
                    int scaleStatus = m_source.BaseStream.ReadByte();
                    debugText.AppendLine(String.Format("ok, status {0}", scaleStatus));

                    // Any status but 6, including the -1 that ReadByte returns at end of stream,
                    // waits a further second and restarts the cycle without clearing the reading
                    // or touching timeoutCount.
                    if (scaleStatus != 6)
                    {
                        Thread.Sleep(1000);
                        continue;
                    }

                    debugText.Append("Request current weight...");
                    m_source.BaseStream.WriteByte(17);
                    m_source.BaseStream.Flush();
                    int readBytes = 0;

                    // Read may return fewer bytes than asked, so it loops until all 15 are in; 0
                    // bytes means the stream has ended.
                    while (readBytes < buffer.Length)
                    {
                        var read = m_source.BaseStream.Read(buffer, readBytes, buffer.Length - readBytes);
                        if (read == 0)
                            throw new EndOfStreamException();
                        readBytes += read;
                    }

                    // ASCII gives one char per byte, so the char indexes below match byte offsets
                    // in the record.
                    rawText = Encoding.ASCII.GetString(buffer);
                    // A record came, so the run of timeouts is over.
                    timeoutCount = 0;
                }

                catch (TimeoutException)
                {
                    // Весы не отвечают: after more than 100 timeouts in a row the reading is
                    // cleared
                    if (++timeoutCount > 100)
                    {
                        // After this reset the next clear comes only after another 101 timeouts in
                        // a row.
                        timeoutCount = 0;
                        Logger.Error(debugText.ToString());
                        lock (m_sync)
                        {
                            m_weightInfo = null;
                        }
                    }
                    continue;
                }

                catch (Exception x)
                {
                    // Any other exception clears the reading at once and the loop continues, so
                    // the thread ends only once m_terminating is set.
                    debugText.Append(String.Format("\r\n{0} - {1}", x.GetType().Name, x.Message));
                    Logger.Error(debugText.ToString());
                    lock (m_sync)
                    {
                        m_weightInfo = null;
                    }
                    continue;
                }
                #endregion

                WeightInfo wi = new WeightInfo();

                // Стабильность
                switch (rawText[2])
                {
                    // Char 2 is the state flag; L and O both mean Overload, and any other char
                    // clears the reading, and the continue restarts the while loop.
                    case 'L':
                    case 'O':
                        wi.StableState = JalteTo.ScaleLib.Scale.StableState.Overload;
                        break;
                    case 'S':
                        wi.StableState = JalteTo.ScaleLib.Scale.StableState.Stable;
                        break;
                    case 'U':
                        wi.StableState = JalteTo.ScaleLib.Scale.StableState.Unstable;
                        break;
                    default:
                        lock (m_sync)
                        {
                            m_weightInfo = null;
                        }
                        continue;
                }

                // The record is not read for net or gross, so the type stays Unknown.
                wi.WeightType = JalteTo.ScaleLib.Scale.WeightType.Unknown;

                // Вес
                String stringDataWeight = rawText.Substring(4, 6).Replace(" ", String.Empty);
                // Chars 4 to 9 hold the unsigned weight; the fixed '.' separator keeps parsing
                // independent of the thread culture, and AllowDecimalPoint alone rejects a sign
                // inside the field.
                System.Globalization.NumberFormatInfo numberFormatInfo = new System.Globalization.NumberFormatInfo();
                numberFormatInfo.NumberDecimalSeparator = ".";
                decimal newWeight;
                if (!decimal.TryParse(
                      stringDataWeight
                    , System.Globalization.NumberStyles.AllowDecimalPoint, numberFormatInfo, out newWeight))
                {
                    lock (m_sync)
                    {
                        m_weightInfo = null;
                    }
                }
                else
                {
                    // Char 3 carries the sign, e.g. '-' with a field of ' 1.250' gives -1.250.
                    if (rawText[3] == '-')
                        newWeight *= -1;

                    wi.Weight = newWeight;

                    // если статус нестабилен, но показания весов не изменялись между опросами
                    if (wi.Weight == prevWeight && wi.StableState == StableState.Unstable)
                    {
                        // E.g. two records in a row with 1.250 and flag U: the second is published
                        // as Stable.
                        wi.StableState = StableState.Stable;
                    }
                    // Updated for every parsed weight, including Overload records and records then
                    // dropped for an unknown unit; SetStream does not reset it.
                    prevWeight = wi.Weight;

                    // единица измерения
                    switch (rawText.Substring(10, 2).Trim().ToLower())
                    {
                        // Chars 10 and 11, trimmed and lower-cased; both g and gr mean grams.
                        case "g":
                        case "gr":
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
                            lock (m_sync)
                            {
                                m_weightInfo = null;
                            }
                            continue;
                    }

                    // инициализируем состояние весами

                    lock (m_sync)
                    {
                        // Stored without cloning; GetWeightInfo hands callers a Clone instead.
                        m_weightInfo = wi;
                    }
                }
            }
        }
        #endregion

        #region IScale Members

        public string GetFriendlyName()
        {
            return "CAS AP";
        }

        public WeightInfo GetWeightInfo()
        {
            lock (m_sync)
            {
                // Clone of the current reading, or null when there is none, taken under the lock
                // the thread publishes with.
                return (WeightInfo)m_weightInfo?.Clone();
            }
        }

        public void SetStream(Stream stream)
        {
            // Обрабатываем предыдущий поток
            if (m_thread != null)
            {
                // The flag is set before the reader is disposed, so when the disposed reader makes
                // the thread's next call fail, the loop sees the flag and exits.
                m_terminating = true;
                m_source.Dispose(); // обязательно раньше чем Thread
                // ждем пока поток закончит работу
                try
                {
                    // Up to 5 s for the thread to end by itself; Abort is the fallback, and an
                    // exception from Join or Abort is only logged.
                    if (!m_thread.Join(5000)) // 5 sec
                    {
                        m_thread.Abort();
                    }

                }
                catch (Exception x)
                {
                    Logger.Error(Logger.FormatException(x));
                }


            }

            lock (m_sync)
            {
                m_weightInfo = null;
            }

            // запускаем новый поток
            if (stream != null)
            {
                m_source = new StreamReader(stream, Encoding.ASCII);
                // Bounds each read to 1 s so a silent scale cannot block the thread indefinitely;
                // setting it throws on a stream that does not support timeouts.
                m_source.BaseStream.ReadTimeout = 1000;

                m_thread = new Thread(ThreadProc);
                m_thread.Name = "AP";
                m_terminating = false;
                m_thread.Start();
            }
        }



        public Guid Id
        {
            get
            {
                return new Guid("{BCD3BD37-8D0B-449B-8437-F117C4B980E5}");
            }
        }

        #endregion
    }
}
