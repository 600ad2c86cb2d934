/*
 * Polls a scale over a stream on a background thread, writing the ASCII request "[W]" every 200 ms
 * and parsing the 24-character line that comes back. The record gives weight, sign and unit;
 * stability is worked out here by counting equal weights in a row. Results, or null on failures,
 * go into m_weightInfo under m_sync, where GetWeightInfo reads them. SetStream starts polling a
 * stream and, if called again, stops the old thread first; the thread also ends on end of stream
 * or any error other than a timeout.
 */
using System;
using System.Text;
using System.IO;
using System.Threading;
using JalteTo.ScaleLib.Scale;

namespace JalteTo.ScaleLib.ScalePlugins.Citizen
{
    /// <summary>
    /// Весы Citizen CBx2-501i
    /// </summary>
    public class Scale : IScale
    {
        #region private 

        private readonly object m_sync = new object();
        /// <summary>
        /// Request sent each cycle; static, so all instances share the one array, which is only
        /// read.
        /// </summary>
        private static readonly byte[] mS_requestData = Encoding.ASCII.GetBytes("[W]");
        /// <summary>
        /// A fixed '.' decimal separator, so parsing does not depend on the thread culture.
        /// </summary>
        private static readonly System.Globalization.NumberFormatInfo mS_NumberFormatInfo = new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = "." };
        private WeightInfo m_weightInfo = null;
        private Thread m_thread = null;
        StreamReader m_source = null;
        bool m_terminating = false;

        /// <summary>
        /// Фоновый поток
        /// </summary>
        private void ThreadProc()
        {
            int timeoutCount = 0; // счётчик таймаутов
            int repeatedWeight = 0; // счётчик одинаковых значений веса
            // Null until the first weight parses, so the first reading is counted as new.
            decimal? prevWeight = null;

            // Работаем пока весы включены и пока не установлен флаг terminate
            while (!m_terminating)
            {
                string rawText = String.Empty;
                try
                {
                    Thread.Sleep(200); // без паузы не очень хорошо работает
                    try
                    {
                        // If emptying the reader's buffer throws, for instance on a disposed
                        // reader, the thread ends without logging.
                        m_source.DiscardBufferedData();
                    }
                    catch (Exception)
                    {
                        break;
                    }
                    m_source.BaseStream.Write(mS_requestData, 0, mS_requestData.Length); // запросим данные
                    // ReadLine strips the line end and waits up to the 1 s ReadTimeout.
                    rawText = m_source.ReadLine(); // и прочитаем ответ
                }

                catch (TimeoutException)
                {
                    timeoutCount++;
                    // Only the fifth timeout in a row clears the reading; earlier ones keep the
                    // last reading, and later ones leave it null until a line arrives.
                    if (timeoutCount == 5)
                    {
                        // Нет весов
                        lock (m_sync)
                        {
                            m_weightInfo = null;
                        }
                    }
                    continue;
                }

                catch (Exception x)
                {
                    lock (m_sync)
                    {
                        m_weightInfo = null;
                    }
                    // Any other exception clears the reading and ends the thread; nothing is
                    // logged.
                    break;
                }

                if (rawText == null)
                {
                    // скорее всего весы отключились
                    lock (m_sync)
                    {
                        m_weightInfo = null;
                    }
                    break;
                }
                // Any line, even one that then fails to parse, ends the run of timeouts.
                timeoutCount = 0;

                // A line not exactly 24 chars clears the reading; prevWeight and repeatedWeight
                // are kept.
                if (rawText.Length != 24)
                {
                    lock (m_sync)
                    {
                        m_weightInfo = null;
                    }
                }
                else
                { // парсим строку

                    WeightInfo wi = new WeightInfo();

                    // Стабильность
                    decimal newWeight;
                    // Chars 5-20 with spaces removed; AllowDecimalPoint alone means the field
                    // itself must hold no sign.
                    if (!decimal.TryParse(
                        rawText.Substring(5, 16).Replace(" ", String.Empty), // со 5-го символа, 16 штук
                        System.Globalization.NumberStyles.AllowDecimalPoint,
                        mS_NumberFormatInfo,
                        out newWeight))
                    {
                        // что-то прислали такое, что совершенно не похоже на число
                        lock (m_sync)
                        {
                            m_weightInfo = null;
                        }
                    }
                    else
                    {
                        // Char 4 carries the sign, e.g. '-' with a field of '1.250' gives -1.250.
                        if (rawText[4] == '-')
                            newWeight *= -1;

                        // Example: weights 2.5, 2.5, 2.5 give repeatedWeight 0, 1, 2, so only the
                        // third is Stable; a different value restarts the count at 0 with the new
                        // weight.
                        if (prevWeight != null && prevWeight == newWeight)
                        {
                            repeatedWeight++;
                        }
                        else
                        {
                            prevWeight = newWeight;
                            repeatedWeight = 0;
                        }

                        // Если показания весов не были равны предыдущим показаниям, более двух раз 
                        // то считаем вес нестабильным.
                        if (prevWeight != null && repeatedWeight > 1)
                            wi.StableState = StableState.Stable;
                        else
                            wi.StableState = StableState.Unstable;
                        wi.Weight = newWeight;

                        // Chars 21-23 without spaces, lower-cased; an unrecognised unit does not
                        // clear the reading but is published as Unknown.
                        string unit = rawText.Substring(21, 3).Replace(" ", String.Empty).ToLower();
                        if (unit == "g")
                            wi.WeightUnit = WeightUnit.g;
                        else if (unit == "mg")
                            wi.WeightUnit = WeightUnit.mg;
                        else if (unit == "ct")
                            wi.WeightUnit = WeightUnit.ct;
                        else
                            wi.WeightUnit = WeightUnit.Unknown;

                        // инициализируем состояние весами
                        wi.WeightType = JalteTo.ScaleLib.Scale.WeightType.Unknown;
                        lock (m_sync)
                        {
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
            return "Citizen";
        }

        public WeightInfo GetWeightInfo()
        {
            lock (m_sync)
            {
                // Clone of the current reading under m_sync, or null when there is none.
                if (m_weightInfo != null)
                {
                    return (WeightInfo)m_weightInfo.Clone();
                }
                return null;
            }
        }

        public void SetStream(Stream stream)
        {
            // Обрабатываем предыдущий поток
            if (m_thread != null)
            {
                // Flag first; then disposing the reader makes the thread's next stream call fail
                // and break out.
                m_terminating = true;
                m_source.Dispose(); // обязательно раньше чем Thread
                // ждем пока поток закончит работу
                try
                {
                    // Up to 5 s for the thread to end by itself before Abort, so it never runs on
                    // beside the next one.
                    if (!m_thread.Join(5000))
                        m_thread.Abort();
                }
                catch
                { }
            }

            // The old stream's reading is dropped even when stream is null.
            lock (m_sync)
            {
                m_weightInfo = null;
            }

            // запускаем новый поток
            if (stream != null)
            {
                m_source = new StreamReader(stream, Encoding.ASCII);
                m_source.BaseStream.WriteTimeout = 200;
                // With a 1 s read timeout and the 200 ms pause, five read timeouts in a row take
                // at least about 6 s before the reading is cleared.
                m_source.BaseStream.ReadTimeout = 1000;

                m_thread = new Thread(ThreadProc);
                m_terminating = false;
                m_thread.Start();
            }
        }

        public Guid Id
        {
            get
            {
                return new Guid("BA34E023-8A3C-468E-8B6F-80142D6FA514");
            }
        }

        #endregion
    }
}
