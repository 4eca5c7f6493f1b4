/*
 * Decodes one 16-bit profile sample whose low two bits mark it as a scuba depth frame, and unpacks
 * depth, gas and speed level from the remaining bits.
 */
using Evbetro.IrdaApi.Extension;
using Evbetro.IrdaApi.Interface;
using System;
using System.Collections.Generic;

namespace Evbetro.IrdaApi.Data
{
    public class ScubaDepthFrame : IFrameRaw
    {
        public ScubaDepthFrame(IEnumerable<byte> buffer)
            : this(buffer.LEndTo<ushort>()) { }

        public ScubaDepthFrame(UInt16 rawValue)
        {
            int type = rawValue & 3;
            if (type != (int)FrameRawType.ScubaDepthFrame) //non è sample
                throw new FrameFormatException();
            this.FrameType = FrameRawType.ScubaDepthFrame;
            // Bits 2–12 give an 11-bit depth from 0 to 2047, which ToString labels dmSW; bit 13 is
            // the gas flag (0 or 1) and bits 14–15 the speed level (0 to 3).
            Depth = (ushort)((rawValue >> 2) & 0x7FF);
            Gas = ((rawValue >> 13) & 1);
            SpeedLevel = ((rawValue >> 14) & 3);
        }

        #region interface implementation
        public FrameRawType FrameType { get; private set; }

        #endregion

        #region public properties
        public UInt16 Depth { get; private set; }

        public int Gas { get; private set; }

        public int SpeedLevel { get; private set; }
        #endregion

        public override string ToString()
        {
            return string.Format("Type: {0} \tDepth: {1} dmSW \tGas: {2} \tSpeedLevel: {3}\n", (int)FrameType, Depth, Gas, SpeedLevel);
        }
    }
}
