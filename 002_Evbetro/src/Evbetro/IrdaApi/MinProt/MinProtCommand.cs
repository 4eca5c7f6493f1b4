/*
 * Computes a table-driven, most-significant-bit-first CRC-16 with polynomial 0x1021, and holds a
 * command byte with its payload bytes. The CRC class fills its 256-entry lookup table once in the
 * constructor, and ComputeChecksum then folds in each input byte with one table lookup.
 * MinProtCommand is a plain carrier that frames are built from and parsed back into.
 */
using System;
using System.Text;

namespace Evbetro.IrdaApi.MinProt
{
    internal class Crc16Ccitt

    {

        /// <summary>
        /// 4129 is 0x1021, the generator polynomial with its x^16 term left implicit.
        /// </summary>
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

                // Each entry is the remainder for byte i placed in the high byte, found bit by
                // bit: when the top bit of temp XOR a is set, the shift is followed by an XOR with
                // the polynomial.
                a = (ushort)(i << 8);

                for (int j = 0; j < 8; ++j)

                {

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
                // The high byte of crc XOR the input byte picks the table entry, and the low byte
                // moves up; with crc 0 and byte 0x01 the result is table[1] = 0x1021.
                crc = (ushort)((crc << 8) ^ table[((crc >> 8) ^ (0xff & bytes[i]))]);

            }

            return crc;

        }



        public byte[] ComputeChecksumBytes(byte[] bytes)

        {

            ushort crc = ComputeChecksum(bytes);

            // BitConverter follows the host byte order, so on little-endian machines the low CRC
            // byte comes first.
            return BitConverter.GetBytes(crc);

        }

    }



    public class MinProtCommand

    {

 

         /// <summary>
         /// Payload stays null here, so it has to be set before a frame is built from this command.
         /// </summary>
         public MinProtCommand()

        {

  

        }

 

        public MinProtCommand(Byte command)

            : this(command, new byte[0])
         {

 

        }



        public MinProtCommand(Byte command, Byte[] payload)

         {

             Command = command;

             Payload = payload;



         }

 

         public Byte Command { get; set; }

 

         public Byte[] Payload { get; set; }

 

    }

}
