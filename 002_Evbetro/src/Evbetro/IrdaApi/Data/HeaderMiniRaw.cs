/*
 * Decodes a short 23-byte index record: an Id, a header type, the address of the full header, the
 * profile address range, a sample count and a start date. A zero Id skips every other field and
 * leaves fixed default values.
 */
using Evbetro.IrdaApi.Extension;
using Evbetro.IrdaApi.Interface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evbetro.IrdaApi.Data
{
    public class HeaderMiniRaw
    {
        /// <summary>
        /// Matches offsets 0–22 read by the constructor; the constructor itself does not compare
        /// the buffer length with this value.
        /// </summary>
        public const int HEADER_MIN_RAW_DIMENSION = 23;

        #region public properties
        public ushort Id { get; private set; }

        public HeaderRawType Type { get; private set; }

        public UInt32 HeaderAddress { get; private set; }

        public UInt32 ProfileStartAddress { get; private set; }

        public UInt32 ProfileEndAddress { get; private set; }

        public Int32 ProfileSampleNumber { get; private set; }

        public DateTime DateStart { get; private set; }
        #endregion

        /// <summary>
        /// Initialize a new istance of HeaderMiniRaw taking as input the buffer, and so arranging it
        /// </summary>
        /// <param name="buffer">Input Buffer coming from computer</param>
        public HeaderMiniRaw(IEnumerable<byte> buffer)
        {
            var bufferArray = buffer.ToArray();
            Id = bufferArray.LEndTo<UInt16>(0);
            // With a zero Id nothing past the first two bytes is read: Type becomes Air, the
            // addresses and count become 0, and DateStart keeps DateTime.MinValue.
            if (Id != 0)
            {
                // The enum cast accepts any byte value, including ones that name no HeaderRawType
                // member.
                Type = (HeaderRawType)bufferArray.LEndTo<byte>(0 + 2);
                HeaderAddress = bufferArray.LEndTo<UInt32>(0 + 3);
                ProfileStartAddress = bufferArray.LEndTo<UInt32>(0 + 7);
                ProfileEndAddress = bufferArray.LEndTo<UInt32>(0 + 11);
                ProfileSampleNumber = bufferArray.LEndTo<UInt16>(0 + 15);
                // Year at 17–18, then month, day, hour and minute at 19–22; an invalid date throws
                // ArgumentOutOfRangeException, which this constructor does not catch.
                DateStart = new DateTime(bufferArray.LEndTo<UInt16>(0 + 17), bufferArray[0 + 19], bufferArray[0 + 20], bufferArray[0 + 21], bufferArray[0 + 22], 0);
            }
            else
            {
                Type = HeaderRawType.Air;
                HeaderAddress = 0;
                ProfileStartAddress = 0;
                ProfileEndAddress = 0;
                ProfileSampleNumber = 0;
            }
        }
    }
}
