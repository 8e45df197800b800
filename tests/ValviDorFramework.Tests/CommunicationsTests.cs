using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using ValviDor.Framework.IO;
using Xunit;

namespace ValviDorFramework.Tests
{
    public class CommunicationsTests
    {
        const byte ECHO = 0x01;

        /// <summary>
        /// An instrument on an in-memory line: answers ECHO with the data it was sent, nothing else.
        /// </summary>
        class LoopbackTransport : ITransport
        {
            public event TransportDataReceivedEventHandler DataReceived;
            public bool IsOpen { get; set; }
            public bool Open() { return IsOpen = true; }
            public void Close() { IsOpen = false; }
            /// <summary>
            /// Push raises DataReceived on the caller's thread.
            /// </summary>
            public void Push(byte[] packet) { DataReceived(this, new TransportDataReceivedEventArgs(packet, packet.Length)); }
            public bool Send(byte[] data, int offset, int count)
            {
                // In a DVR2 packet, byte 3 is the command. Any other command gets no reply, which
                // leads to a time-out.
                if (data[offset + 3] == ECHO)
                {
                    // Count minus 8 leaves the payload: 4 header bytes (id, length, command)
                    // before it and a 4-byte CRC after it.
                    byte[] reply = Dvr2Reply(ECHO, 1, data.Skip(offset + 4).Take(count - 8).ToArray());
                    // The reply arrives on a pool thread after Send returns, as it would from a
                    // real line.
                    ThreadPool.QueueUserWorkItem(delegate { DataReceived(this, new TransportDataReceivedEventArgs(reply, reply.Length)); });
                }
                return true;
            }
        }

        class Instrument : Communications<DVR2Message>
        {
            public Instrument(int timeout) : base(new DVR2Packetizer()) { rxTimeout = timeout; }
            public ushort Request(byte cmd, ref byte[] data, bool raise = false) { return SendMessage(cmd, ref data, raise); }
            protected override void OnSimulateReceive(ref DVR2Message msg, byte[] data) { msg.Data = Enumerable.Reverse(data).ToArray(); }
            public readonly BlockingCollection<DVR2Message> OutOfBand = new BlockingCollection<DVR2Message>();
            protected override void OnOOBMessageReceived(DVR2Message msg) { OutOfBand.Add(msg); }
            public void Monitor() { StartReceiveMonitor(); }
        }

        static byte[] Dvr2Reply(byte cmd, byte status, byte[] data)
        {
            // The length counts the command and status bytes plus the data. BitConverter writes in
            // host order, little-endian on x86.
            var packet = new byte[] { DVR2Packetizer.SLAVE_ID }.Concat(BitConverter.GetBytes((ushort)(data.Length + 2)))
                .Concat(new byte[] { cmd, status }).Concat(data).ToArray();
            // The CRC covers every byte before it.
            return packet.Concat(BitConverter.GetBytes(CRC32.Compute(packet, 0, packet.Length))).ToArray();
        }

        static byte[] M5eReply(byte cmd, ushort status, byte[] data)
        {
            // The status goes in big-endian. The two trailing zero bytes are the checksum slot,
            // overwritten below.
            byte[] packet = new byte[] { 0xFF, (byte)data.Length, cmd }.Concat(ByteSwap.GetBytes(status)).Concat(data).Concat(new byte[2]).ToArray();
            Array.Copy(ByteSwap.GetBytes(new M5ePacketizer().Checksum(packet, 0, packet.Length)), 0, packet, packet.Length - 2, 2);
            return packet;
        }

        [Fact]
        public void RequestGetsItsReplyAndATimeOutWhenNoneComes()
        {
            var instrument = new Instrument(500) { TransportLayer = new LoopbackTransport() };
            var trace = new List<DebugCommsType>();
            instrument.DebugCommsEvent += (sender, e) => trace.Add(e.Type);
            Assert.True(instrument.Open());
            Assert.True(instrument.IsOpen);

            byte[] data = { 0x48, 0x69 };
            Assert.Equal(ErrorCodes.STATUS_OK, instrument.Request(ECHO, ref data));
            Assert.Equal(new byte[] { 0x48, 0x69 }, data);

            data = new byte[] { 9 };
            var watch = Stopwatch.StartNew();
            Assert.Equal(ErrorCodes.STATUS_RESPONSE_TIMEOUT, instrument.Request(0x02, ref data));
            // The wait must last close to the 500 ms rxTimeout. The upper bound only allows for a
            // slow test host.
            Assert.InRange(watch.ElapsedMilliseconds, 400, 5000);
            // On a time-out, data is left as it was.
            Assert.Equal(new byte[] { 9 }, data);
            // With raise set, a time-out throws instead of returning a status.
            Assert.Contains("Timed out", Assert.Throws<Exception>(() => instrument.Request(0x02, ref data, true)).Message);

            // The timer re-arms: a reply after a time-out is still taken.
            data = new byte[] { 7 };
            Assert.Equal(ErrorCodes.STATUS_OK, instrument.Request(ECHO, ref data));
            Assert.Equal(new byte[] { 7 }, data);
            Assert.Contains(DebugCommsType.Transmit, trace);
            Assert.Contains(DebugCommsType.Receive, trace);
            instrument.Close();
            Assert.False(instrument.IsOpen);
            Assert.Equal(ErrorCodes.STATUS_PORT_NOT_OPEN, instrument.Request(ECHO, ref data));
        }

        [Fact]
        public void OutOfBandMessagesReachTheReceiveMonitor()
        {
            var transport = new LoopbackTransport();
            var instrument = new Instrument(500) { TransportLayer = transport };
            instrument.Open();
            instrument.Monitor();
            // A second monitor on the same instrument throws.
            Assert.Throws<Exception>(() => instrument.Monitor());
            // Two packets in one read must both be delivered.
            transport.Push(Dvr2Reply(0x30, 1, new byte[] { 5 }).Concat(Dvr2Reply(0x31, 2, new byte[0])).ToArray());
            DVR2Message msg;
            Assert.True(instrument.OutOfBand.TryTake(out msg, 5000));
            Assert.Equal(new byte[] { 5 }, msg.Data);
            Assert.True(instrument.OutOfBand.TryTake(out msg, 5000));
            Assert.Equal(0x31, msg.Command);
            instrument.Close();
            transport.Push(Dvr2Reply(0x32, 1, new byte[0]));
            // After Close, nothing pushed reaches the out-of-band queue.
            Assert.False(instrument.OutOfBand.TryTake(out msg, 100));
        }

        [Fact]
        public void SimulatedInstrumentNeedsNoTransport()
        {
            var instrument = new Instrument(1000) { Simulate = true };
            Assert.True(instrument.Open());
            byte[] data = { 1, 2, 3 };
            Assert.Equal(ErrorCodes.STATUS_OK, instrument.Request(0x05, ref data));
            // With Simulate set, no transport is needed; OnSimulateReceive reverses the data.
            Assert.Equal(new byte[] { 3, 2, 1 }, data);
            instrument.Close();
        }

        [Fact]
        public void Dvr2PacketsCarryLengthCommandAndCrc32()
        {
            var dvr2 = new DVR2Packetizer();
            // The length is 3: one command byte plus two data bytes.
            Assert.Equal(new byte[] { 0x5A, 0x03, 0x00, 0x10, 0x01, 0x02, 0xFF, 0x03, 0x44, 0xB0 }, dvr2.Pack(0x10, new byte[] { 1, 2 }));
            // 0xCBF43926 is the CRC-32 check value for "123456789". Giving the same value over 13
            // bytes shows that Checksum leaves out the last 4, which is the CRC slot.
            Assert.Equal(unchecked((int)0xCBF43926), dvr2.Checksum(Encoding.ASCII.GetBytes("123456789    "), 0, 13));

            // Noise, a good reply, a failed reply, then the start of another.
            byte[] good = Dvr2Reply(0x10, 1, new byte[] { 0xAA, 0xBB });
            byte[] failed = Dvr2Reply(0x11, 2, new byte[0]);
            // Leading noise is 0x00 0x13, and the buffer ends with a reply cut off after 5 bytes.
            byte[] buffer = new byte[] { 0x00, 0x13 }.Concat(good).Concat(failed).Concat(good.Take(5)).ToArray();
            int size = buffer.Length;
            DVR2Message msg;
            Assert.True(dvr2.Unpack(buffer, ref size, out msg));
            Assert.Equal(0x10, msg.Command);
            Assert.Equal(ErrorCodes.STATUS_OK, msg.Status);
            Assert.Equal(new byte[] { 0xAA, 0xBB }, msg.Data);
            Assert.True(dvr2.Unpack(buffer, ref size, out msg));
            Assert.Equal(ErrorCodes.STATUS_FAILED, msg.Status);
            // Status 2 maps to STATUS_FAILED, and an empty payload gives null Data.
            Assert.Null(msg.Data);
            Assert.False(dvr2.Unpack(buffer, ref size, out msg));
            // Size is the count of bytes not yet used; the partial reply stays for the next read.
            Assert.Equal(5, size);

            // A header whose length is below 2 is noise: the reply after it is still found.
            buffer = new byte[] { DVR2Packetizer.SLAVE_ID, 0x01, 0x00 }.Concat(good).ToArray();
            size = buffer.Length;
            Assert.True(dvr2.Unpack(buffer, ref size, out msg));

            // This flips the first data byte, so the CRC no longer matches.
            good[5] ^= 0xFF;
            size = good.Length;
            Assert.False(dvr2.Unpack(good, ref size, out msg));
        }

        [Fact]
        public void M5ePacketsCarryABigEndianCcittCrc()
        {
            var m5e = new M5ePacketizer();
            byte[] packet = m5e.Pack(0x22, new byte[] { 0x09 });
            Assert.Equal(new byte[] { 0xFF, 0x01, 0x22, 0x09, 0xFE, 0xB4 }, packet);
            Assert.Equal("01 22 09 CRC:FEB4", m5e.ToString(packet));

            byte[] buffer = new byte[] { 0x55 }.Concat(M5eReply(0x22, 0x0102, new byte[] { 0x12, 0x34 })).ToArray();
            int size = buffer.Length;
            M5eMessage msg;
            Assert.True(m5e.Unpack(buffer, ref size, out msg));
            // The leading 0x55 is dropped along with the reply, which leaves 0.
            Assert.Equal(0, size);
            Assert.Equal(0x22, msg.Command);
            Assert.Equal(0x0102, msg.Status);
            Assert.Equal(new byte[] { 0x12, 0x34 }, msg.Data);

            buffer = M5eReply(0x22, 0, new byte[] { 0x12, 0x34 });
            buffer[5] ^= 1;
            size = buffer.Length;
            Assert.False(m5e.Unpack(buffer, ref size, out msg));
            // A bad checksum consumes nothing.
            Assert.Equal(buffer.Length, size);
        }

        [Fact]
        public void SimplePacketsCarryAnXorChecksum()
        {
            byte[] packet = SimplePacketizer.Pack(new byte[] { 0x02, 0x0A, 0x0B });
            // 0x3A starts the packet, and 0x02 ^ 0x0A ^ 0x0B = 0x03 is the checksum.
            Assert.Equal(new byte[] { 0x3A, 0x02, 0x0A, 0x0B, 0x03 }, packet);
            // Empty data gives null, not an empty packet.
            Assert.Null(SimplePacketizer.Pack(new byte[0]));

            byte[] buffer = new byte[] { 0x00 }.Concat(packet).ToArray();
            int size = buffer.Length;
            var data = new byte[3];
            Assert.True(SimplePacketizer.Unpack(buffer, ref size, data));
            Assert.Equal(new byte[] { 0x02, 0x0A, 0x0B }, data);
            Assert.Equal(0, size);

            buffer = packet.ToArray();
            size = buffer.Length;
            byte[] variable = null;
            // This overload allocates the array to the packet's own length.
            Assert.True(SimplePacketizer.Unpack(buffer, ref size, ref variable, 1));
            Assert.Equal(new byte[] { 0x02, 0x0A, 0x0B }, variable);

            buffer = packet.ToArray();
            buffer[4] ^= 1;
            size = buffer.Length;
            Assert.False(SimplePacketizer.Unpack(buffer, ref size, data));
        }
    }
}
