using System;
using System.Diagnostics;

namespace ValviDor.Framework.IO
{
    /// <summary>
    /// Packetizer used to transform bytes into M5e or SVM23 messages and vice-versa.
    /// </summary>
    public class M5ePacketizer : IPacketizer<M5eMessage>
    {
        /// <summary>
        /// Packet header
        /// </summary>
        private const byte SOH = 0xff;

        // CRC constants for messages
        private UInt16 MSG_CRC_INIT = 0xFFFF;
        /// <summary>
        /// CCITT polynomial applied with a 0xFFFF start value over every byte between the header
        /// and the CRC.
        /// </summary>
        private UInt16 MSG_CCITT_CRC_POLY = 0x1021;

        /// <summary>
        /// SOH, length, command and a 2-byte CRC give 5 bytes; a reply adds 2 status bytes, making
        /// the minimum 7.
        /// </summary>
        private const int MIN_TX_PACKET_SIZE = 5;
        private const byte MIN_RX_PACKET_SIZE = 7;
        /// <summary>
        /// Caps the reply length byte so a corrupt length cannot claim more than 255 bytes in one
        /// packet.
        /// </summary>
        private const byte MAX_RX_DATA_SIZE = 248;

        /// <summary>
        /// Pack a command and some data into a packet.
        /// </summary>
        /// <param name="command">M5e/SVM23 command</param>
        /// <param name="data">Data to send.</param>
        /// <returns>Assembled packet for transmission.</returns>
        public byte[] Pack(byte command, byte[] data)
        {
            byte DataLen = 0;
            if (data != null)
                DataLen = (byte)data.Length;
            // The assert is checked only while the length is cast to a byte, so longer data wraps
            // modulo 256 before this check.
            Trace.Assert(DataLen <= 250);
            byte[] packet = new byte[DataLen + MIN_TX_PACKET_SIZE];
            byte j = 0;
            packet[j++] = SOH;
            packet[j++] = DataLen;
            packet[j++] = command;
            if (DataLen > 0)
                System.Array.Copy(data, 0, packet, j, DataLen);
            j += DataLen;
            // The CRC covers the length, command and data bytes and is written big-endian into the
            // last two bytes.
            System.Array.Copy(ByteSwap.GetBytes(Checksum(packet, 0, packet.Length)), 0, packet, j, sizeof(UInt16));
            return packet;
        }

        /// <summary>
        /// Unpack a packet and return the message with command, status and data.
        /// </summary>
        /// <param name="Buffer">The packet stream</param>
        /// <param name="BufSize">Size of packaet</param>
        /// <param name="Msg">Unpacked message</param>
        /// <returns></returns>
        public bool Unpack(byte[] Buffer, ref int BufSize, out M5eMessage Msg)
        {
            Msg = null;
            if (BufSize < MIN_RX_PACKET_SIZE)
                return false;
            int packetSize = 0;
            int j = 0;
            byte len;
            // Scanning stops 7 bytes before the end, since no complete packet can start past that
            // point.
            for (int i = 0; i <= BufSize - MIN_RX_PACKET_SIZE; i++)
            {
                if (Buffer[i] == SOH)
                {
                    j = i + 1;
                    len = Buffer[j++]; // message length 
                    // Over-long lengths and failed CRCs fall through to the next byte, so a 0xFF
                    // inside a payload is not taken as a packet start for good.
                    if (len <= MAX_RX_DATA_SIZE)
                    {
                        // A packet with 4 data bytes has a 4 + 7 = 11 byte footprint: SOH, len,
                        // cmd, 2 status bytes, data and 2 CRC bytes.
                        packetSize = len + MIN_RX_PACKET_SIZE;
                        // make sure remaining bytes in buffer a big enough
                        if ((i + packetSize) <= BufSize)
                        {
                            Msg = new M5eMessage();
                            Msg.Command = Buffer[j++];
                            Msg.Status = ByteSwap.ToUInt16(Buffer, j);
                            j += 2; // skip status
                            Msg.Data = null;
                            if (len > 0)
                            {
                                Msg.Data = new byte[len];
                                System.Array.Copy(Buffer, j, Msg.Data, 0, len);
                            }
                            j += len;
                            Msg.Length = len;
                            Msg.Checksum = ByteSwap.ToUInt16(Buffer, j);
                            if (Checksum(Buffer, i, packetSize).Equals(Msg.Checksum))
                            {
                                // Remove processed packet from buffer stream
                                BufSize -= (i + packetSize);
                                // Bytes before the packet are dropped along with it, so garbage
                                // ahead of a valid packet is discarded on success.
                                System.Array.Copy(Buffer, i + packetSize, Buffer, 0, BufSize);
                                return true;
                            }
                        }
                    }
                }
            } // for(;;)
            // On failure the buffer is left intact so a packet split across reads can complete on
            // a later call.
            return false;
        }
        /// <summary>
        /// Calculates a 16 bit CRC checksum
        /// </summary>
        /// <param name="data">The buffer to use to calculate the checksum.</param>
        /// <returns>Calculated checksum.</returns>
        public UInt16 Checksum(byte[] buffer, int offset, int length)
        {
            // Skip 1 byte of header, and 2 bytes of crc at the end of packet
            UInt16 crc_calc = MSG_CRC_INIT;
            // Bytes from offset+1 to offset+length-3 are included, skipping the header byte and
            // the two trailing CRC bytes.
            for (int i = (offset + 1); i < (offset + length - 2); i++)
                CRC_calcCrc8(ref crc_calc, buffer[i]);
            return crc_calc;
        }
        private void CRC_calcCrc8(ref UInt16 crc_calc, byte ch)
        {
            bool topBitSet = false;
            byte mask = 0x80;
            for (byte index = 0; index < 8; ++index)
            {
                if ((crc_calc & 0x8000) == 0x8000)
                    topBitSet = true;
                else
                    topBitSet = false;
                // Data bits are shifted in MSB first after the top bit is tested, then the
                // polynomial is applied if that bit was set.
                crc_calc <<= 1;
                if ((ch & mask) == mask)
                    ++crc_calc;
                if (topBitSet)
                    crc_calc ^= MSG_CCITT_CRC_POLY;
                mask >>= 1;
            }
        }
        /// <summary>
        /// Leaves out the SOH byte and shows the CRC read big-endian from the last two bytes.
        /// </summary>
        public string ToString(byte[] packet)
        {
            string s = "";
            if (packet != null && packet.Length > 0)
                for (int i = 1; i < packet.Length - 2; i++)
                    s += packet[i].ToString("X2") + " ";
            return string.Format("{0}CRC:{1:X4}", s,
                ByteSwap.ToUInt16(packet, packet.Length - 2));
        }
    }
}
