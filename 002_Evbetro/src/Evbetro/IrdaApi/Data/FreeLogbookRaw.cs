using Evbetro.IrdaApi.Interface;
using System.Collections.Generic;

namespace Evbetro.IrdaApi.Data
{
    /// <summary>
    /// Raw data structure fro a logbook (it can be linked directly to a file)
    /// </summary>
    public class FreeLogbookRaw
    {
        /// <summary>
        /// Holds references only; the frame sequence is stored as given, not enumerated here.
        /// </summary>
        public FreeLogbookRaw(IHeaderRaw header, IEnumerable<IFrameRaw> frames)
        {
            Header = header;
            Frames = frames;
        }

        public IHeaderRaw Header { get; private set; }

        public IEnumerable<IFrameRaw> Frames { get; private set; }
    }
}
