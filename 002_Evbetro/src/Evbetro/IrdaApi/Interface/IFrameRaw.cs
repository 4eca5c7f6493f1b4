namespace Evbetro.IrdaApi.Interface
{
    /// <summary>
    /// One decoded profile frame.
    /// </summary>
    public interface IFrameRaw
    {
        FrameRawType FrameType { get; }
    }

    /// <summary>
    /// One decoded logbook header; callers cast it to its class.
    /// </summary>
    public interface IHeaderRaw
    {
    }
}
