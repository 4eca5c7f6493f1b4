namespace Evbetro.Algo
{
    /// <summary>
    /// Livelli di ALTITUDINE
    /// </summary>
    public enum LvlAltitude
    {
        /// <summary>
        /// Each level is passed to Altitudine.Get_Algo_phN2 to get the starting tissue pressure.
        /// Level0 is the default.
        /// </summary>
        Level0,
        Level1,
        Level2,
        Level3
    }
}
