/*
 * Builds and parses command frames made of three 0xAA start bytes, a control byte holding the
 * payload length, the command byte, up to 15 payload bytes, two CRC bytes and a 0x55 end byte. The
 * building constructors compute the CRC at once. FrameSerialize lays out the bytes in a linked
 * list and then byte-stuffs everything after the start bytes. The byte-array constructor checks
 * the length and CRC of a received frame and throws ArgumentException on failure. GetCommand hands
 * the fields back as a MinProtCommand.
 */
using System;

using System.Collections.Generic;

using System.Linq;



namespace Evbetro.IrdaApi.MinProt
{
    internal class MinProtFrame

    {

        protected const byte START_CHAR = 0xAA;

        protected const int NUMBER_START_CHAR = 3;

        protected const byte STUFF_CHAR = 0x55;

        protected const byte END_CHAR = 0x55;

        protected const int PAYLOAD_MAX_LEN = 15;

        protected const int CONTROL_POSITION = 3;

        protected const int COMMAND_POSITION = 4;

        protected const int PAYLOAD_POSITION = 5;

 

        private byte control;

        public readonly byte command;

        public readonly byte[] payload;

        private byte[] checksum = new byte[2] { 0, 0 };



        public MinProtFrame(byte command, byte[] payload)

        {

            this.command = command;

            this.payload = payload;

 

            // Control carries only the payload length, so a payload over 15 bytes is rejected
            // rather than cut short.
            if (payload.Length <= PAYLOAD_MAX_LEN)

                control = (byte)payload.Length;

            else

                throw new ArgumentException("Dimensione massima del payload superata", "MaxPayloadLen");



            // The CRC covers control, command and payload, but not the start, end or stuffing
            // bytes.
            Crc16Ccitt crc = new Crc16Ccitt(InitialCrcValue.Zeros);

            List<byte> crcInput = new List<byte>();

            crcInput.Add(control);

            crcInput.Add(command);

            if(payload.Length > 0)

                crcInput.AddRange(payload);

            checksum = crc.ComputeChecksumBytes(crcInput.ToArray());
 
        }



        public MinProtFrame(byte command)

            : this(command, new byte[0])

        {



        }



        public MinProtFrame(MinProtCommand command)

            : this(command.Command, command.Payload)

        {



        }



        public MinProtFrame(byte[] buffer)

        {

            Crc16Ccitt crc = new Crc16Ccitt(InitialCrcValue.Zeros);

 

            // Fields are read at the fixed offsets of the unstuffed layout, with index 3 as the
            // control byte.
            if (buffer[CONTROL_POSITION] > PAYLOAD_MAX_LEN)

            {

                throw new ArgumentException("Dimensione Payload non corretta", "FrameCorrupt");

            }

            List<byte> crcInput = new List<byte>();

            // Takes control + 2 bytes from index 3: for example, a control of 2 gives indices 3 to
            // 6, which are control, command and two payload bytes.
            crcInput.AddRange(buffer.Skip(CONTROL_POSITION).Take(buffer[CONTROL_POSITION] + 2));

            checksum = crc.ComputeChecksumBytes(crcInput.ToArray());



            // The two CRC bytes must sit just before the final end byte, in the order that
            // ComputeChecksumBytes produces.
            if (checksum[0] != buffer[buffer.Length - 3] || checksum[1] != buffer[buffer.Length - 2])

            {

                throw new ArgumentException("CheckSum non corretta", "FrameCorrupt");

            }



            control = buffer[CONTROL_POSITION];

            command = buffer[COMMAND_POSITION];

            payload = buffer.Skip(PAYLOAD_POSITION).Take(buffer[CONTROL_POSITION]).ToArray();

 

        }



        public byte[] FrameSerialize()

        {

            LinkedList<byte> buffer = new LinkedList<byte>();



            LinkedListNode<byte> ptr = buffer.AddFirst(START_CHAR);

            // AddFirst already placed one start byte, hence NUMBER_START_CHAR - 1 more.
            for (int i = 0; i < NUMBER_START_CHAR-1; i++)

            {

                ptr = buffer.AddAfter(ptr, START_CHAR);

            }



            ptr = buffer.AddAfter(ptr, control);

            ptr = buffer.AddAfter(ptr, command);



            for (int i = 0; i < payload.Length; i++)

            {

                ptr = buffer.AddAfter(ptr, payload[i]);

            }

            for (int i = 0; i < checksum.Length; i++)

            {

                ptr = buffer.AddAfter(ptr, checksum[i]);

            }



            ptr = buffer.AddAfter(ptr, END_CHAR);



            // Stuffing runs last, so it also covers the checksum and the end byte.
            BufferStuffing(buffer);

            return buffer.ToArray();

        }



        public MinProtCommand GetCommand()

        {

            return new MinProtCommand(command, payload);

        }



        /// <summary>
        /// After every second consecutive 0xAA, a 0x55 is inserted and the run count restarts. Body
        /// bytes AA AA AA therefore become AA AA 55 AA, and three 0xAA never follow each other as
        /// they do at the start.
        /// </summary>
        private void BufferStuffing(LinkedList<byte> buffer)

        {

            LinkedListNode<byte> ptr;

            int count_start = 0;



            ptr = buffer.First;

            for (int i = 0; i < NUMBER_START_CHAR; i++)

            {

                ptr = ptr.Next;

            }



            // The count is taken before any insertion, and ptr steps onto each inserted node
            // before moving on. The loop therefore visits each original byte once and never
            // rechecks a stuffing byte.
            int buffersize = buffer.Count - NUMBER_START_CHAR;

            for (int i = 0; i < buffersize; i++)

            {

                if (ptr.Value == START_CHAR && count_start == 0)

                {

                    count_start++;

                }

                else if (ptr.Value == START_CHAR && count_start == 1)

                {

                    count_start = 0;

                    ptr = buffer.AddAfter(ptr, STUFF_CHAR);

                }

                else

                {

                    count_start = 0;

                }

                ptr = ptr.Next;

            }

        }



    }



}
