using System;


namespace JalteTo.ScaleLib.Scale
{
    /// <summary>
    /// Условия и способы взвешивания
    /// </summary>
    public interface IScale
    {
        /// <summary>
        /// Возвращает строку по которой можно распознать данные весы
        /// </summary>
        /// <returns> Например "Массак 500" </returns>
        string GetFriendlyName();

        /// <summary>
        /// Latest reading as a separate copy, or null when there is no valid reading.
        /// </summary>
        WeightInfo GetWeightInfo();

        /// <summary>
        /// Hands over the data stream and starts background reading; null stops reading.
        /// </summary>
        void SetStream(System.IO.Stream stream);

        /// <summary>
        /// Stable identifier of the scale type.
        /// </summary>
        Guid Id
        {
            get;
        }

    }
}
