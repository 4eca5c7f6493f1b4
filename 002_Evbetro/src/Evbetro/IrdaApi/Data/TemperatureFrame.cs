/*
 * Decodes a two-byte temperature frame. The low two bits must carry the temperature-frame tag,
 * bits 2-14 hold the magnitude in tenths of a degree, and bit 15 is the sign.
 */
using Evbetro.IrdaApi.Extension;
using Evbetro.IrdaApi.Interface;
using System;
using System.Collections.Generic;

namespace Evbetro.IrdaApi.Data
{
    public class TemperatureFrame : IFrameRaw
    {
        /// <summary>
        /// Reads bytes 0-1 as a ushort.
        /// </summary>
        public TemperatureFrame(IEnumerable<byte> buffer)
            : this(buffer.LEndTo<ushort>())
        {
        }

        /// <summary>
        /// Any other value in bits 0-1 throws FrameFormatException before any property is set.
        /// </summary>
        public TemperatureFrame(ushort rawValue)
        {
            //CHECK FRAMES VALIDITY
            var bit0To1 = (rawValue & 0x03);
            if (bit0To1 != (int)FrameRawType.TemperatureFrame)
            {
                throw new FrameFormatException();
            }

            FrameType = FrameRawType.TemperatureFrame;
            var temperature = (ushort)(rawValue >> 2 & 0x1FFF);
            // A magnitude of 250 with bit 15 clear gives 25.0; with bit 15 set it gives -25.0.
            if ((rawValue >> 0xF & 0x01) == 0)
                Temperature = (float)temperature / 10;
            else
                Temperature = (float)temperature * -1 / 10;
        }


        public FrameRawType FrameType { get; private set; }
        public float Temperature { get; private set; }


        public override string ToString()
        {
            return string.Format("Type: {0} \tTemperature: {1} °C\n", (int)FrameType, Temperature);
        }
    }
}
