namespace Evbetro.Algo
{
    /// <summary>
    /// Lvello di fattore di sicurezza.
    /// </summary>
    public enum LvlSafetyFactor
    {
        /// <summary>
        /// Nessun fattore di sicurezza
        /// </summary>
        Level0,
        /// <summary>
        /// File della dr06 moltiplicati per il fattore 1.1
        /// </summary>
        Level1,
        /// <summary>
        /// Fattore di sicurezza doppio, file della dr06 * 1.1 * 1.1.
        /// </summary>
        Level2
    }
}
