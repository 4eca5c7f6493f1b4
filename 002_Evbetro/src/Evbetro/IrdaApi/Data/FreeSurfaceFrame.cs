/*
 * Decodes one 16-bit profile sample whose low two bits mark it as a surface frame and whose upper
 * 14 bits hold a surface time in seconds.
 */
using Evbetro.IrdaApi.Extension;
using Evbetro.IrdaApi.Interface;
using System;
using System.Collections.Generic;

namespace Evbetro.IrdaApi.Data
{
    public class FreeSurfaceFrame : IFrameRaw
    {
        public FreeSurfaceFrame(IEnumerable<byte> buffer)
            : this(buffer.LEndTo<ushort>()) { }

        public FreeSurfaceFrame(UInt16 rawValue)
        {
            int type = rawValue & 3;
            // Any other type value in the low two bits throws FrameFormatException.
            if (type != (int)FrameRawType.FreeSurfaceFrame) //non è sample
                throw new FrameFormatException();
            this.FrameType = FrameRawType.FreeSurfaceFrame;
            // The 14-bit field allows 0 to 16383 seconds, about 4.5 hours; a field value of 300
            // gives 5 minutes.
            SurfaceTime = new TimeSpan(0, 0, ((rawValue >> 2) & 0x3FFF));
        }

        #region interface implementation
        public FrameRawType FrameType { get; private set; }

        #endregion

        public TimeSpan SurfaceTime { get; private set; }
        
        public override string ToString()
        {
            return string.Format("Type: {0}\tSurf time: {1} Sec\n", (int) FrameType, SurfaceTime.TotalSeconds);
        }
    }
}
