/*
 * Pairs one decoded header with its sequence of frames, storing both references exactly as passed,
 * without checks.
 */
using Evbetro.IrdaApi.Interface;
using System.Collections.Generic;

namespace Evbetro.IrdaApi.Data
{
    public class ScubaLogbookRaw
    {
        public ScubaLogbookRaw(IHeaderRaw header, IEnumerable<IFrameRaw> frames)
        {
            Header = header;
            Frames = frames;
        }

        public IHeaderRaw Header { get; private set; }
        public IEnumerable<IFrameRaw> Frames { get; private set; }
    }
}
