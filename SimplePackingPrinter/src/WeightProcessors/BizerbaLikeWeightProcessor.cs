using System;
using JalteTo.Logs;
using JalteTo.ScaleLib.Scale;

namespace SimplePackingPrinter.WeightProcessors
{
    /// <summary>
    /// Вариант со стабилизацией. В этом варианте метод AddWeight вызывается каждый раз при получении данных от Весов.
    /// Если вес стабилен и превышает минимальный то вызывается событие Print.
    /// Последующие вызовы метода AddWeight ничего не делают, если данные от весов не изменились
    /// Вызов события Print будет прозиходить только при переходе "нестабильный" - "стабильный вес"
    /// Это нужно чтобы печать происходила однократо. Побходного принтера в таком случае использовать нельзя.
    /// </summary>
    class BizerbaLikeWeightProcessor:IWeightProcessor
    {
        private readonly decimal m_minWeight;
        public event EventHandler<WeightProcessorPrintEventArgs> Print;
        public WeightInfo Weight { get; private set; }

        /// <summary>
        /// A null reading clears Weight, so the next reading is not compared with the one before
        /// the gap.
        /// </summary>
        public void AddWeight(WeightInfo weightInfo)
        {
            if (weightInfo == null)
            {
                Weight = null;
                return;
            }

            // Repeats of the last reading are dropped, so a steady stable weight prints once. Any
            // new reading that is stable and at or above the minimum prints, even without an
            // unstable reading in between.
            if (weightInfo.Equals(Weight))
            {
                Logger.Trace("BizerbaWeightProcessor: new weight info equals with current");
                return;
            }
            Weight = weightInfo;
            Logger.Trace($"BizerbaWeightProcessor: new weight info accepted [{weightInfo.Weight}, {weightInfo.StableState}]");
            // The minimum is inclusive here. With 0.05, a stable 0.05 prints.
            if (weightInfo.StableState==StableState.Stable && weightInfo.Weight>=m_minWeight)
            {
                Logger.Trace($"BizerbaWeightProcessor: print event [{weightInfo.Weight}, {weightInfo.StableState}]");
                Print?.Invoke(this, new WeightProcessorPrintEventArgs(weightInfo));
            }
        }

        /// <summary>
        /// Создает обработчик для требоательных весов Bizerba
        /// </summary>
        /// <param name="minWeight">Минимальный вес счетущийся стабильным</param>
        public BizerbaLikeWeightProcessor(decimal minWeight)
        {
            m_minWeight = minWeight;
            Logger.Trace($"BizerbaWeightProcessor: minWeight {minWeight}");
        }
    }
}
