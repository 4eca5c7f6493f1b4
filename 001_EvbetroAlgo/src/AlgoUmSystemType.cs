namespace Evbetro.Algo
{
    /// <summary>
    /// Tipi di sistemi di unità di misura usati nell'algoritmo.
    /// </summary>
    public enum AlgoUmSystemType
    {
        /// <summary>
        /// Metrico, [mt]
        /// </summary>
        MetricSystem = 0,
        /// <summary>
        /// Imperiale, [ft]
        /// </summary>
        ImperialSystem = 1
    }
}
