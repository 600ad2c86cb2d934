namespace JalteTo.ScaleLib.Scale
{
    /// <summary>
    /// Состояния весов
    /// </summary>
    public enum StableState
    {
        /// <summary>
        /// Default value of the enum, used when nothing is known.
        /// </summary>
        Unknown = 0,    // 0, весы не подключены
        Stable = 1,     // 1, вес стабилен
        Unstable = 2,   // 2, вес нестабилен
        Overload = 3,   // 3, перегруз
    };

    /// <summary>
    /// Тип состояния весов
    /// </summary>
    public enum WeightType
    {
        /// <summary>
        /// Used when the protocol gives no net/gross flag.
        /// </summary>
        Unknown = 0,
        Net = 1,
        Gross = 2,
    };

    /// <summary>
    /// Единицы измерения веса
    /// </summary>
    public enum WeightUnit
    {
        /// <summary>
        /// Used when the unit in the reply is not recognised.
        /// </summary>
        Unknown = 0,
        kg = 1,
        g = 2,
        lb = 3,
        oz = 4,
        mg = 5,
        ct = 6,
    };
}
