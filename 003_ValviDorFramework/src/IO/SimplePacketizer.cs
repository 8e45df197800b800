using System;

namespace ValviDor.Framework.IO
{
    /// <summary>
    /// Packetizer for simple packetized serial protocol
    /// </summary>
    public static class SimplePacketizer
    {
        /// <summary>
        /// Packet header value
        /// </summary>
        const byte HEADER = (byte)':';
        /// <summary>
        /// Number of overhead bytes in the simple packet
        /// </summary>
        const int PACKET_OVERHEAD = 2;

        /// <summary>
        /// Pack some data in a simple packet.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] Pack(byte[] data)
        {
            // Null or empty data gives a null packet rather than a header with only a checksum.
            if (data == null || data.Length == 0)
                return null;
            // Layout: ':' header, data bytes, then one XOR checksum byte over the data alone.
            byte[] packet = new byte[data.Length + PACKET_OVERHEAD];
            packet[0] = HEADER;
            Array.Copy(data, 0, packet, 1, data.Length);
            packet[data.Length + 1] = Checksum(data, 0, data.Length);
            return packet;
        }

        /// <summary>
        /// Unpack some data from a simple packet
        /// </summary>
        /// <param name="Buffer">The packet buffer</param>
        /// <param name="BufSize">The length of the packet buffer</param>
        /// <param name="data">Unpacked data</param>
        /// <returns></returns>
        public static bool Unpack(byte[] Buffer, ref int BufSize, byte[] data)
        {
            // Fixed-length form: the data array's length decides how many bytes a packet must
            // hold.
            int dataLen = data.Length + PACKET_OVERHEAD;
            if (Buffer == null || Buffer.Length == 0 || Buffer.Length < dataLen)
                return false;
            bool result = false;
            int processedCount = 0;
            for (int i = 0; i < BufSize; i++)
            {
                processedCount = i;
                // A ':' inside the data can be taken as a header, but its checksum will normally
                // fail and scanning goes on.
                if (Buffer[i].Equals(HEADER))
                {
                    if ((i + dataLen) > BufSize)
                        break;
                    if (Buffer[i + data.Length + 1] == Checksum(Buffer, i + 1, data.Length))
                    {
                        Array.Copy(Buffer, i + 1, data, 0, data.Length);
                        result = true;
                        // On success the bytes before the packet and the packet itself are both
                        // removed from the buffer.
                        processedCount += dataLen;
                        break;
                    }

                }
            }
            // When no packet is found, bytes up to the last index scanned, or to a header too near
            // the end, are dropped, keeping a partial packet for the next read.
            if (processedCount > 0)
            {
                BufSize -= processedCount; // adjust buffer size
                Array.Copy(Buffer, processedCount, Buffer, 0, BufSize); // shift buffer contents 
            }
            return result;
        }
        /// <summary>
        /// Unpack some variable length data in a simple packet.
        /// </summary>
        /// <param name="Buffer">The packet buffer.</param>
        /// <param name="BufSize">The size of the packet buffer.</param>
        /// <param name="data">The unpacked message data.</param>
        /// <param name="LenIndex">The start index of the length parameter in the simple packet.</param>
        /// <returns></returns>
        public static bool Unpack(byte[] Buffer, ref int BufSize, ref byte[] data, int LenIndex)
        {
            // Variable-length form: the byte at LenIndex after the header holds the length of the
            // data following that byte.
            if (Buffer == null || BufSize == 0 || BufSize < (LenIndex + PACKET_OVERHEAD)
                || Buffer.Length < BufSize)
                return false;
            bool result = false;
            int processedCount = 0;
            int msgLen = 0;
            for (int i = 0; i < BufSize; i++)
            {
                processedCount = i;
                if (Buffer[i].Equals(HEADER) // found a header in packet
                    && (i + LenIndex + PACKET_OVERHEAD) <= BufSize) // at large enough to hold a message
                {
                    // Example: LenIndex 2 and a length byte of 5 give msgLen 7, the data between
                    // the header and the checksum.
                    msgLen = LenIndex + Buffer[i + LenIndex]; // total packet size, without overhead
                    // Uses >=, so the checksum byte must lie strictly inside BufSize.
                    if ((i + msgLen + 1) >= BufSize)
                        break; // message not fully/available in the buffer
                    if (Buffer[i + msgLen + 1] == Checksum(Buffer, i + 1, msgLen))
                    {
                        data = new byte[msgLen];
                        Array.Copy(Buffer, i + 1, data, 0, msgLen);
                        result = true;
                        processedCount += msgLen + PACKET_OVERHEAD;
                        break;
                    }

                }
            }
            if (processedCount > 0)
            {
                BufSize -= processedCount; // adjust buffer size
                Array.Copy(Buffer, processedCount, Buffer, 0, BufSize); // shift buffer contents 
            }
            return result;
        }
        /// <summary>
        /// Calculates an 8-bit xor checksum
        /// </summary>
        /// <param name="data">The buffer to perform the checksum upon.</param>
        /// <returns>Calculated 8-bit checksum.</returns>
        static byte Checksum(byte[] data, int offset, int length)
        {
            // Empty input gives 0, the same as a real XOR of zero.
            if (data == null || data.Length == 0)
                return 0;
            if (offset < 0 || offset > data.GetUpperBound(0))
                throw new ArgumentOutOfRangeException("index");
            if (data.Length < offset + length)
                throw new ArgumentOutOfRangeException("length");
            // Starting from the first byte, not 0, gives the same XOR and needs length of at least
            // 1.
            byte result = data[offset];
            for (int i = offset + 1; i < offset + length; ++i)
                result ^= data[i];
            return result;
        }
    }
}
