namespace Evbetro.IrdaApi.Frame
{
    /// <summary>
    /// Dive type as stored in the dive tables (mnDiveType).
    /// </summary>
    public enum DiveTypes
    {
        Air = 0,
        Nitrox = 1,
        Free = 2,
        Gauge = 3
    }
}
