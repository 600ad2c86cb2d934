using System;
using JalteTo.ScaleLib.Scale;

namespace SimplePackingPrinter.WeightProcessors
{
    /// <summary>
    /// Интерфейс для реализации обработчика, который анализирует вес со весов, и в определенный момент печатает этикетку
    /// </summary>
    interface IWeightProcessor
    {
        /// <summary>
        /// Raised when the processor decides a label should be printed. The args carry the reading
        /// that caused it.
        /// </summary>
        event EventHandler<WeightProcessorPrintEventArgs> Print;
        /// <summary>
        /// Последний взвешенные данные с весов. Если весы выключен, то свойтсво содержит null
        /// </summary>
        WeightInfo Weight { get;}
        /// <summary>
        /// Добавляет данные о весах в обработчик
        /// </summary>
        /// <param name="weightInfo"></param>
        void AddWeight(WeightInfo weightInfo);
    }
}
