using System;
using System.IO;
using System.Threading;
using JalteTo.ScaleLib.Scale;
using JalteTo.Logs;

namespace JalteTo.ScaleLib.ScalePlugins.A4D
{
    /// <summary>
    /// MASSA-K A4D scale: binary protocol with a 2-byte status and a 2-byte weight, always in
    /// kilograms.
    /// </summary>
    public class Scale : IScale
    {
        #region private 

        private object m_sync = new object();
        Stream m_source = null;
        bool m_terminating = false;
        private WeightInfo m_weightInfo = null;
        private Thread m_thread = null;
              
        /// <summary>
        /// Фоновый поток
        /// </summary>
        private void ThreadProc()
        {
            Logger.Trace("Massa-K A4D plugin. Thread started");

            byte[] bufSign = new byte[2];
            byte[] bufStatus = new byte[2];

            // One WeightInfo is reused for the whole thread; a copy of it is published, so later
            // cycles do not change a published reading.
            WeightInfo wi = new WeightInfo();
            wi.WeightUnit = WeightUnit.kg;

            // -1 so the first weight is never taken as a repeat and has to be read twice.
            decimal prevWeight = -1;

            // Работаем пока весы подключены и пока не установлен флаг terminate
            while (!m_terminating)
            {
                #region ReadStream

                try
                {
                    Thread.Sleep(200); //Без паузы весы работают не очень хорошо

                    // Опрос статуса
                    m_source.WriteByte(0x48);
                    m_source.Flush();
                }
                catch (Exception x)
                {
                    // A failed write is only logged; the status read below still runs.
                    Logger.Error(x.Message);
                }

                try
                {
                    // Both status bytes are read, however the reply is split.
                    for (var n = 0; n < 2; )
                    {
                        var read = m_source.Read(bufStatus, n, 2 - n);
                        if (read == 0)
                            throw new EndOfStreamException();
                        n += read;
                    }
                }
                catch (Exception x)
                {
                    // Весы не отвечают, or the stream was closed or failed
                    Logger.Error("Massa-K A4D plugin. " + x.Message);
                    lock (m_sync)
                    {
                        m_weightInfo = null;
                    }
                    continue;
                }
                // Bit 7 of the first status byte is the stable flag.
                wi.StableState = GetBitValue(bufStatus, 7) ? StableState.Stable : StableState.Unstable;
                // Weight is requested only when the scale reports stable; while unstable the last
                // published value stays.
                if (wi.StableState == StableState.Stable)
                {
                    try
                    {
                        // Опрос веса
                        Thread.Sleep(200); //Без паузы весы работают не очень хорошо
                        m_source.WriteByte(0x45);
                        m_source.Flush();
                    }
                    catch (Exception x)
                    {
                        Logger.Error(x.Message);
                    }
                    try
                    {
                        if (m_source.Read(bufSign, 0, 2) == 2)
                        {
                            // Raw count from 2 bytes, little-endian on x86; bufStatus[1] == 4
                            // gives 0.01 steps, otherwise 0.1, e.g. raw 1250 becomes 12.50 or
                            // 125.0 kg.
                            decimal weight = BitConverter.ToInt16(bufSign, 0) & 0x7FFF;
                            if (bufStatus[1] == 0x04)
                                weight *= 0.01m;
                            else
                                weight *= 0.1m;

                            // Bit 15 of the weight word marks a negative value; the other 15
                            // bits hold the magnitude.
                            if (GetBitValue(bufSign, 15))
                                weight *= -1;

                            wi.Weight = weight;
                            // Published only when two stable polls in a row give the same weight.
                            if (prevWeight == weight)
                            {
                                lock (m_sync)
                                {
                                    m_weightInfo = (WeightInfo)wi.Clone();
                                }
                            }
                            prevWeight = weight;
                        }
                        else
                        {
                            // Short reply: clear the reading rather than use a half-filled buffer.
                            lock (m_sync)
                            {
                                m_weightInfo = null;
                            }
                        }
                    }
                    catch (Exception x)
                    {
                        // Весы не отвечают, or the stream was closed or failed
                        Logger.Error("Massa-K A4D plugin. " + x.Message);
                        lock (m_sync)
                        {
                            m_weightInfo = null;
                        }
                    }
                }
                #endregion
            }
        }
        #endregion

        #region IScale Members

        public string GetFriendlyName()
        {
            return "MASSA-K A4D";
        }

        public WeightInfo GetWeightInfo()
        {
            lock (m_sync)
            {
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
                m_terminating = true;
                // Disposing the stream first makes a blocked Read throw so the thread can leave.
                m_source.Dispose(); // обязательно раньше чем Thread
                // ждем пока поток закончит работу
                try
                {
                    // Up to 5 s for the thread to end by itself before Abort, so it never runs on
                    // beside the next one.
                    if (!m_thread.Join(5000))
                        m_thread.Abort();
                }
                catch (Exception x)
                {
                    Logger.Error(x.Message);
                }
            }

            lock (m_sync)
            {
                m_weightInfo = null;
            }

            // запускаем новый поток
            if (stream != null)
            {
                m_source = stream;
                // Read waits at most 1 s, so a silent scale produces timeouts instead of a hang.
                m_source.ReadTimeout = 1000;

                m_thread = new Thread(ThreadProc);
                m_terminating = false;
                m_thread.Start();
            }
        }

        /// <summary>
        /// Returns bit intNumberBit counted from bit 0 of arrByte[0]; e.g. bit 15 is bit 7 of
        /// arrByte[1].
        /// </summary>
        private bool GetBitValue(byte[] arrByte, int intNumberBit)
        {
            // Guards only numbers above the array's bit count; a number equal to Length*8 still
            // indexes past the end.
            if ((arrByte.Length * 8) < intNumberBit)
                return false;

            int intByte = intNumberBit / 8;
            int intBit = intNumberBit % 8;

            return ((arrByte[intByte] >> intBit & 1) == 1);
        }

        public Guid Id
        {
            get
            {
                // Fixed plugin identifier.
                return new Guid("{0D7D39B9-F2AF-4FDA-915E-5B674404CD8A}");
            }
        }

        #endregion
    }
}
