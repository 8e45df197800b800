using System;
using System.Text;

namespace ValviDor.Framework.IO
{
    /// <summary>
    /// Packetizer class to define the packetizer functions for a DVR2 transceiver.
    /// </summary>
    public class DVR2Packetizer : IPacketizer<DVR2Message>
    {
        /// <summary>
        /// Dvr2 status, success code
        /// </summary>
        const byte SUCCESS = 1;
        /// <summary>
        /// Dvr2 status, error code
        /// </summary>
        const byte FAILED = 2;
        /// <summary>
        /// The upper limit for the size of a receive packet
        /// </summary>
        const UInt16 MAX_RX_DATA_SIZE = UInt16.MaxValue; //2^16-1
        /// <summary>
        /// DVR2 master ID
        /// </summary>
        const byte MASTER_ID = (byte)90;
        /// <summary>
        /// DVR2 slave ID
        /// </summary>
        public const byte SLAVE_ID = (byte)91;

        /// <summary>
        /// The minimum number of bytes for a command(not including sent data)
        /// </summary>
        private const int MIN_CMD_PACKET_SIZE = 8;
        /// <summary>
        /// The minimum number of bytes for a response
        /// </summary>
        private const int MIN_RES_PACKET_SIZE = 9;
        /// <summary>
        /// Caps trace output, counting from index 1, at 31 packet bytes.
        /// </summary>
        const int MAX_PACKET_STRING = 32;

        /// <summary>
        /// Package a command and data in a packet according to the DVR 2 IDD, converting our from big
        /// to little endian if needed.
        /// </summary>
        /// <param name="command">Command ot package.</param>
        /// <param name="data">Data associated with the command, if any.</param>
        /// <returns>Packet for transmission.</returns>
        public byte[] Pack(byte command, byte[] data)
        {
            // DataLen is 16-bit, so more than 65535 data bytes would wrap on the cast.
            UInt16 DataLen = 0;
            if (data != null)
                DataLen += (UInt16)data.Length;
            byte[] packet = new byte[DataLen + MIN_CMD_PACKET_SIZE];
            UInt16 j = 0;
            packet[j++] = MASTER_ID; // Header
            // The length field is DataLen + 1 because it counts the command byte; it is written in
            // host byte order by BitConverter.
            System.Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(DataLen + 1)), 0, packet, j, sizeof(UInt16));
            j += sizeof(UInt16);
            packet[j++] = command;
            if (DataLen > 0)
                System.Array.Copy(data, 0, packet, j, DataLen);
            j += DataLen;
            // The 4-byte CRC goes in the last four bytes and is left out of its own computation.
            System.Array.Copy(BitConverter.GetBytes(Checksum(packet, 0, packet.Length)), 0, packet, j, sizeof(Int32));
            return packet;
        }

        /// <summary>
        /// Unpackages a message from a byte stream (which can be partial messages) according to the dvr2 idd.
        /// Converts our to host endian format.
        /// </summary>
        /// <param name="Buffer">The current buffer to use to unpack the message.</param>
        /// <param name="BufSize">The size of the buffer.</param>
        /// <param name="Msg">Independent message object as a result of the method.</param>
        /// <returns>True if the message is unpacked, false if the message buffer is empty or no complete
        /// message is found in the buffer.</returns>
        public bool Unpack(byte[] Buffer, ref int BufSize, out DVR2Message Msg)
        {
            Msg = null;
            if (BufSize < MIN_RES_PACKET_SIZE)
                return false;
            int packetSize = 0;
            int j = 0;
            UInt16 len;
            int processedBufSize = 0;
            // Only packets starting with the slave ID are searched for, so a reply must be 9 bytes
            // at least: ID, 2 length bytes, cmd, status and a 4-byte CRC.
            for (int i = 0; i <= BufSize - MIN_RES_PACKET_SIZE; i++)
            {
                if (Buffer[i] == SLAVE_ID)
                {
                    // Bytes ahead of each candidate header are recorded so they can be dropped if
                    // no packet is found.
                    processedBufSize = i; // discard any bytes stored since last good message 
                    j = i;
                    Msg = new DVR2Message();
                    Msg.ID = Buffer[j++];
                    len = BitConverter.ToUInt16(Buffer, j);
                    Msg.Length = len; // includes status, cmd, data len!
                    // The wire length counts command and status, so 2 is subtracted to get the
                    // data size; a length below 2 wraps this UInt16 to a very large value, and such
                    // a header is no packet.
                    len -= 2; // subtrac status and cmd len
                    j += 2;
                    // Example: wire length 6 gives 4 data bytes and a packet size of 4 + 9 = 13.
                    packetSize = len + MIN_RES_PACKET_SIZE;
                    // make sure remaining bytes in buffer a big enough
                    if ((i + packetSize) <= BufSize)
                    {
                        Msg.Command = Buffer[j++];
                        // Status is reduced to 0 for the success byte and 1, STATUS_FAILED, for
                        // any other value.
                        Msg.Status = Buffer[j++] == SUCCESS ? ErrorCodes.STATUS_OK : ErrorCodes.STATUS_FAILED;
                        Msg.Data = null;
                        if (len > 0)
                        {
                            Msg.Data = new byte[len];
                            System.Array.Copy(Buffer, j, Msg.Data, 0, len);
                        }
                        j += len;
                        Msg.Checksum = BitConverter.ToInt32(Buffer, j);
                        if (Checksum(Buffer, i, packetSize).Equals(Msg.Checksum))
                        {
                            // Remove processed packet from buffer stream
                            BufSize -= (i + packetSize);
                            System.Array.Copy(Buffer, i + packetSize, Buffer, 0, BufSize);
                            return true;
                        }
                    }
                    else if (Msg.Length >= 2)
                    {
                        // no need to carry on, if there aren't enough bytes left in the buffer
                        Msg = null;
                        // The first header whose packet runs past the end stops the scan, so the
                        // partial packet is kept for the next read.
                        break;
                    }
                    // A header with a failed CRC or a length below 2 is discarded and the scan
                    // moves to the next byte.
                    Msg = null;
                }
            } // for(;;)
            // Without a packet, bytes before the last candidate header are dropped, but that
            // header and what follows are kept.
            if (processedBufSize > 0)
            {
                // remove processed bytes, having not found a good packet so far
                BufSize -= processedBufSize;
                System.Array.Copy(Buffer, processedBufSize, Buffer, 0, BufSize);
            }
            return false;
        }
        /// <summary>
        /// Calculates a CRC (CRC32 in effect) for a packet.
        /// Assumed the last 4 bytes of the buffer has been left free for the CRC value.
        /// </summary>
        /// <param name="data">The buffer to use to calculate the crc.</param>
        /// <returns>The calculated crc value.</returns>
        public int Checksum(byte[] buffer, int offset, int length)
        {
            // The CRC takes length minus 4 bytes starting at offset, so it includes the ID byte.
            return CRC32.Compute(buffer, offset, length - sizeof(Int32));
        }
        public string ToString(byte[] packet)
        {
            string s = "";
            if (packet != null && packet.Length > 0)
            {
                int n = Math.Min(packet.Length - sizeof(Int32), MAX_PACKET_STRING);
                for (int i = 1; i < n; i++)
                    s += packet[i].ToString("X2") + " ";
                if (n < packet.Length - sizeof(Int32))
                    s += "...";
            }
            return string.Format("{0}CRC:{1:X4}", s,
                BitConverter.ToUInt32(packet, packet.Length - sizeof(Int32)));
        }
    }
}
