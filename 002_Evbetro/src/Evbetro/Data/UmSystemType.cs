namespace Evbetro.Data
{
    /// <summary>
    /// The program's unit system, stored as ConfigEvbetroUCI.UM (mnUM).
    /// </summary>
    public enum UmSystemType
    {
        MetricSystem = 0,
        ImperialSystem = 1
    }
}
