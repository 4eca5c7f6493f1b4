namespace Evbetro.Algo
{
    /// <summary>
    /// Stato della gestione delle deep stop.
    /// </summary>
    public enum DeepStopStatus
    {
        /// <summary>
        /// No DS
        /// </summary>
        Off = 0,
        /// <summary>
        /// Primo passaggio per il calcolo delle deep stop, in questo passaggio si determina se sono necessarie le deep stop.
        /// </summary>
        Calculation = 1,
        /// <summary>
        /// Determinazione della deep stop, si imposta la profondità e il tempo della deepstop.
        /// </summary>
        Define = 2,
        /// <summary>
        /// This is the last state after Off, Calculation and Define. The numeric values are
        /// explicit, so reordering the members keeps them stable.
        /// </summary>
        Execution = 3
    }
}
