namespace Evbetro.Algo
{
    /// <summary>
    /// Tipo di Fermata
    /// </summary>
    public enum StopType
    {
        /// <summary>
        /// The numeric values are explicit and stay fixed even if the members are reordered.
        /// </summary>
        Deep = 0,
        Decompressive = 1,
        Safety = 2
    }
}
