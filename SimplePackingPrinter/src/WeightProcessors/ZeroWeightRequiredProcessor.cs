using System;
using JalteTo.ScaleLib.Scale;

namespace SimplePackingPrinter.WeightProcessors
{
    /// <summary>
    /// Бесконечная печать
    /// Дождаться ноля весов.
    /// При первом стабильном значении больше минимального вызывается Print.
    /// Это событие вызовется один раз до следующего ноля весов
    /// </summary>
    class ZeroWeightRequiredProcessor:IWeightProcessor
    {
        private readonly decimal m_minWeight;

        /// <summary>
        /// Starts false, so after start-up nothing prints until a stable reading at or below the
        /// minimum is seen.
        /// </summary>
        private bool m_wasNull = false;
        public ZeroWeightRequiredProcessor(decimal minWeight)
        {
            m_minWeight = minWeight;
        }
        public void AddWeight(WeightInfo info)
        {
            Weight = info;
            // A null reading leaves the armed state as it was.
            if (Weight == null)
                return;
            // The minimum is exclusive here. With 0.05, a stable 0.05 re-arms and 0.06 prints.
            // Printing disarms until the next stable low reading.
            if (m_wasNull && Weight.Weight > m_minWeight && Weight.StableState == StableState.Stable)
            {
                m_wasNull = false;
                Print?.Invoke(this, new WeightProcessorPrintEventArgs(Weight));
                return;
            }
            if (Weight.Weight <= m_minWeight && Weight.StableState == StableState.Stable)
            {
                m_wasNull = true;
            }
        }

        public event EventHandler<WeightProcessorPrintEventArgs> Print;
        public WeightInfo Weight { get; private set; }
    }
}
