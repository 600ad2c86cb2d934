/*
 * Fake scale that needs no port: it makes up readings from a sine wave, so its weight rises and
 * falls without hardware.
 */
using System;
using System.IO;
using JalteTo.ScaleLib.Scale;

namespace JalteTo.ScaleLib.ScalePlugins.Emulator
{
    public class Scale : IScale
    {
        public string GetFriendlyName() {
            return "Эмулятор весов";
        }

        private int m_r;
        private WeightInfo m_weightInfo;
        private int m_ticks;
        readonly Random m_rnd = new Random();

        public WeightInfo GetWeightInfo() {
            var nCurrentTicks = Environment.TickCount;
            // A new value is made at most every 500 ms; calls in between get a copy of the last
            // one.
            if (nCurrentTicks - m_ticks < 500) {
                return (WeightInfo) m_weightInfo?.Clone();
            }

            m_ticks = nCurrentTicks;
            var nAngle = m_r*(Math.PI/180);
            m_r++;
            if (m_r > 180) {
                m_r = 0;
            }

            // The angle steps one degree per new value from 0 to 180 and then wraps. At 30° the
            // weight is 5.000 and at 90° it is 10. A reading is Stable when Next returns 6 to 9,
            // four times in ten.
            m_weightInfo = new WeightInfo(decimal.Round((decimal)(Math.Sin(nAngle)*10), 3), m_rnd.Next(0, 10) > 5 ? StableState.Stable : StableState.Unstable);
            return (WeightInfo)m_weightInfo.Clone();
        }

        public void SetStream(Stream stream) {
        }

        public Guid Id
        {
            get { return EmulatorId; }
        }

        public static Guid EmulatorId
        {
            get { return new Guid("{b24f5945-4511-485a-b853-e722d38f1252}"); }
        }
    }
}
