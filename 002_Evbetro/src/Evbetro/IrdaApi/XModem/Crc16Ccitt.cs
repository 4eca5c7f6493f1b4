/*
 * Computes a table-driven, most-significant-bit-first CRC-16 with polynomial 0x1021, starting from
 * the chosen InitialCrcValue. The constructor fills the 256-entry lookup table once, and
 * ComputeChecksum then folds in one byte per lookup.
 */
using System;
using System.Text;

namespace Evbetro.IrdaApi.XModem


{
    internal class Crc16Ccitt
    {

        const ushort poly = 4129;

        ushort initialValue;

        ushort[] table = new ushort[256];

 

        public Crc16Ccitt(InitialCrcValue initialValue)
        {

 

            this.initialValue = (ushort)initialValue;

            ushort temp, a;

            for (int i = 0; i < table.Length; ++i)

            {

                temp = 0;

                a = (ushort)(i << 8);

                for (int j = 0; j < 8; ++j)

                {

                    // This is bit-by-bit division of the byte held in the high position: when the
                    // top bit of temp XOR a is set, shift and XOR in the polynomial.
                    if (((temp ^ a) & 0x8000) != 0)

                    {

                        temp = (ushort)((temp << 1) ^ poly);

                    }

                    else

                    {

                        temp <<= 1;

                    }

                    a <<= 1;

                }

                table[i] = temp;

            }

        }

 

        public ushort ComputeChecksum(byte[] bytes)

        {

            ushort crc = this.initialValue;

            for (int i = 0; i < bytes.Length; ++i)
            {
                // The high byte of crc XOR the input byte picks the entry; with crc 0 and byte
                // 0x01 this gives table[1] = 0x1021.
                crc = (ushort)((crc << 8) ^ table[((crc >> 8) ^ (0xff & bytes[i]))]);

            }

            return crc;

        }

 
        public byte[] ComputeChecksumBytes(byte[] bytes)

        {

            ushort crc = ComputeChecksum(bytes);

            // The byte order follows the host, so the low byte comes first on little-endian
            // machines.
            return BitConverter.GetBytes(crc);

        }

    }

}
