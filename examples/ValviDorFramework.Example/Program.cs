/*
 * Exercises the library against two definition files. An engine definition's scalings are printed,
 * converted between units, localised, written out and read back. A CAN gateway file is validated,
 * given a cloned channel and written. Main then packs and unpacks DVR2, M5e and simple packets.
 * Next it drives a Dvr2Instrument over LoopbackTransport, which answers only the echo command,
 * from a thread-pool thread, so one request gets a reply and the other times out. Last, it looks
 * up a DataPro folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ValviDor.Framework.DataPro;
using ValviDor.Framework.IO;
using ValviDor.Framework.UnitsOfMeasure;

namespace ValviDorFramework.Example
{
    /// <summary>
    /// An in-memory transport playing a DVR2 transceiver: it answers command ECHO with the data it
    /// was sent and leaves every other command unanswered.
    /// </summary>
    class LoopbackTransport : ITransport
    {
        /// <summary>
        /// The only command the loopback answers. Main sends it for the reply and sends 0x02 to
        /// show a time-out.
        /// </summary>
        public const byte ECHO = 0x01;
        public event TransportDataReceivedEventHandler DataReceived;
        public bool IsOpen { get; private set; }
        public bool Open() { return IsOpen = true; }
        public void Close() { IsOpen = false; }

        public bool Send(byte[] data, int offset, int count)
        {
            // request: 5A len16 cmd data crc32
            byte cmd = data[offset + 3];
            if (cmd == ECHO)
            {
                // The data starts after the 4-byte header (ID, 16-bit length, command) and
                // excludes the 4-byte CRC, hence count - 8. For example, a request with 2 data
                // bytes has count 10 and yields those 2 bytes.
                byte[] reply = Program.Dvr2Reply(cmd, data.Skip(offset + 4).Take(count - 8).ToArray());
                // Raised on a pool thread after Send has returned, so the reply arrives
                // asynchronously while the request is waiting.
                ThreadPool.QueueUserWorkItem(delegate
                {
                    DataReceived?.Invoke(this, new TransportDataReceivedEventArgs(reply, reply.Length));
                });
            }
            // Reports every send as accepted, even unanswered ones. A missing reply shows up only
            // as a time-out.
            return true;
        }
    }

    /// <summary>
    /// The library's caller part of instrument communications: a DVR2 instrument.
    /// </summary>
    class Dvr2Instrument : Communications<DVR2Message>
    {
        /// <summary>
        /// Stores the reply timeout in the base class's rxTimeout field; Main passes 300.
        /// </summary>
        public Dvr2Instrument(int timeout) : base(new DVR2Packetizer()) { rxTimeout = timeout; }

        /// <summary>
        /// data is passed by ref so a reply's data can come back in it. Main hands the returned
        /// status to GetErrorMessage.
        /// </summary>
        public ushort Request(byte cmd, ref byte[] data) { return SendMessage(cmd, ref data, false); }
    }

    static class Program
    {
        static string Hex(byte[] bytes)
        {
            // Null gives an empty string, and BitConverter's "AA-BB" form becomes "AA BB".
            return bytes == null ? "" : BitConverter.ToString(bytes).Replace('-', ' ');
        }

        /// <summary>
        /// A DVR2 reply as an instrument sends it: 5B len16 cmd status data crc32.
        /// </summary>
        public static byte[] Dvr2Reply(byte cmd, byte[] data)
        {
            // The 16-bit length counts the command and status bytes as well as the data, so two
            // data bytes give 4. The status byte is always 1 here.
            var packet = new byte[] { DVR2Packetizer.SLAVE_ID }
                .Concat(BitConverter.GetBytes((ushort)(data.Length + 2))).Concat(new byte[] { cmd, 1 }).Concat(data).ToArray();
            // The CRC32 covers every byte before it, from the ID through the data, and is appended
            // as 4 bytes.
            return packet.Concat(BitConverter.GetBytes(CRC32.Compute(packet, 0, packet.Length))).ToArray();
        }

        static void PrintScalings(DefinitionFile def)
        {
            foreach (ScalingItem s in def.Scalings.OfType<ScalingItem>())
            {
                // Unscaled items print their output range. Calibrated ones print the scaled value
                // at raw 0, half-way and the top raw value.
                if (s.ScaleType == ScalingItem.ScalingType.NoScale)
                    Console.WriteLine("  {0,-16} {1} .. {2} {3}", s.Name, s.MinOutValue, s.MaxOutValue, s.Units);
                else
                {
                    // The input of the last calibration point is taken as the top raw value. For
                    // example, 1000 gives samples at 0, 500 and 1000.
                    ushort top = (ushort)s._calib.Last().In.Value;
                    Console.WriteLine("  {0,-16} raw 0 = {1}, raw {2} = {3}, raw {4} = {5}", s.Name, s.FormatScale(0, true),
                        top / 2, s.FormatScale((ushort)(top / 2), true), top, s.FormatScale(top, true));
                }
            }
        }

        static void Main(string[] args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Both files default to the executable's folder; the first and second arguments
            // override them.
            string defPath = args.Length > 0 ? args[0] : Path.Combine(dir, "engine.def");
            string gwPath = args.Length > 1 ? args[1] : Path.Combine(dir, "gateway.def");

            // Definition file: scaled values, unit conversion, localisation, write back.
            var def = new DefinitionFile();
            // Read signals failure by returning false with the reason in LastError, so Main stops
            // there.
            if (!def.Read(defPath))
                throw new Exception("Cannot read " + defPath + ": " + def.LastError);
            Console.WriteLine("Definition file {0}: {1} channels, {2} scalings", Path.GetFileName(defPath),
                def.Channels.OfType<ChannelItem>().Count(), def.Scalings.OfType<ScalingItem>().Count());
            PrintScalings(def);
            ScalingItem oilp = def.GetScaling("OILP");
            // BackScale turns an engineering value into the raw value that the OILP scaling maps
            // to it.
            Console.WriteLine("  OILP 75.00 psi backscales to raw {0}", oilp.BackScale(75));

            Console.WriteLine("Unit conversion:");
            foreach (var c in new[] { Tuple.Create(UnitType.PoundsPerSquareInch, UnitType.Bar, 150.0), Tuple.Create(UnitType.Celsius, UnitType.Fahrenheit, 100.0),
                Tuple.Create(UnitType.MilesPerHour, UnitType.KilometersPerHour, 200.0), Tuple.Create(UnitType.RevolutionsPerSecond, UnitType.RevolutionsPerMinute, 50.0) })
            {
                var from = new Units(c.Item1);
                // Each tuple holds the source unit, the target unit and the value to convert. The
                // result is printed with up to three decimals.
                Console.WriteLine("  {0} {1} = {2:0.###} {3}", c.Item3, from, from.Convert(c.Item2, c.Item3), new Units(c.Item2));
            }

            // Localize returns whether anything changed. The scalings are printed again to show
            // its effect.
            Console.WriteLine("Localised to EC (changed: {0}):", def.Localize(Locale.EC));
            PrintScalings(def);
            int pmax;
            def.GetVariable("PMAX", out pmax);
            var view = (ViewItem)def.Views["OILP"];
            Console.WriteLine("  SET PMAX = {0}; VIEW OILP uses {1} {2}", pmax, view.ScalingName, view.Picture);
            string outPath = Path.Combine(dir, Path.GetFileNameWithoutExtension(defPath) + "-EC.def");
            // The -EC file is read into a fresh DefinitionFile, so the scaling names printed come
            // from the written file, not from memory.
            def.Write(outPath, false);
            var back = new DefinitionFile();
            back.Read(outPath);
            Console.WriteLine("  written to {0} and read back: {1}", outPath, string.Join(", ", back.GetScalingNames("OILP").Cast<string>()
                .Concat(back.GetScalingNames("SPEED").Cast<string>()).Concat(back.GetScalingNames("FUELP").Cast<string>())));

            // CAN gateway file: read, validate, add a cloned channel, write.
            var gw = new GatewayFile();
            // Same failure handling as for the definition file.
            if (!gw.Read(gwPath))
                throw new Exception("Cannot read " + gwPath + ": " + gw.LastError);
            Console.WriteLine("Gateway file {0}: {1} errors, default byte format {2}", Path.GetFileName(gwPath), gw.Validate(), gw.DefaultFormat);
            foreach (CanMessageItem msg in gw.CanMessages.OfType<CanMessageItem>())
                foreach (CanChannelItem ch in msg.Items.OfType<CanChannelItem>())
                    Console.WriteLine("  {0} {1,-6} id {2} bits 0x{3:X16} {4}", msg.IDString, ch.Name, ch.UniqueID, ch.DataBitMap, ch.Format);
            // Each bit mask of FLAGS is checked against the channel for overlapping bits.
            CanChannelItem flags = gw.FindCanChannel(gw.CanMessages, "FLAGS");
            foreach (BitMaskItem mask in gw.GetBitChannel("FLAGS").Items.OfType<BitMaskItem>())
                Console.WriteLine("  bit mask {0,-6} id {1} bits 0x{2:X16} overlaps: {3}", mask.Name, mask.UniqueID, mask.DataBitMap,
                    gw.BitChannelOverlapsExist(flags, mask, mask.Name));
            CanMessageItem engine = gw.CanMessages.OfType<CanMessageItem>().First();
            // The clone gets a new name and start bit 0x20 before being added to the first CAN
            // message.
            CanChannelItem tps2 = gw.CloneCanChannel(gw.FindCanChannel(gw.CanMessages, "TPS"), "TPS2");
            tps2.StartBit = 0x20;
            gw.AddChannel(engine, tps2);
            Console.WriteLine("  cloned TPS2 (id {0}, scaling {1}): {2} errors", tps2.UniqueID, gw.GetScalingNames("TPS2")[0], gw.Validate());
            // Validating with the start bit at 0x18 shows the errors for that placement in
            // ErrorList. The bit is put back to 0x20 before the file is written.
            tps2.StartBit = 0x18;
            Console.WriteLine("  TPS2 moved to bit 0x18: {0} errors: {1}", gw.Validate(), tps2.ErrorList.Trim());
            tps2.StartBit = 0x20;
            string gwOut = Path.Combine(dir, Path.GetFileNameWithoutExtension(gwPath) + "-out.def");
            gw.Write(gwOut, false);
            Console.WriteLine("  written to {0}:", gwOut);
            // Echoes the written gateway file line by line.
            foreach (string line in File.ReadAllLines(gwOut))
                Console.WriteLine("    " + line);

            // Packetizers.
            var dvr2 = new DVR2Packetizer();
            byte[] request = dvr2.Pack(0x10, new byte[] { 0x01, 0x02 });
            Console.WriteLine("DVR2 request: {0}", Hex(request));
            // A hand-built reply for the same command. size starts at the buffer's length and is
            // passed to Unpack by ref.
            byte[] buffer = Dvr2Reply(0x10, new byte[] { 0xAA, 0xBB });
            int size = buffer.Length;
            DVR2Message dvr2Reply;
            Console.WriteLine("DVR2 reply {0}: unpacked {1}: {2}", Hex(buffer), dvr2.Unpack(buffer, ref size, out dvr2Reply), dvr2Reply);
            var m5e = new M5ePacketizer();
            Console.WriteLine("M5e request: {0}", Hex(m5e.Pack(0x22, new byte[] { 0x09 })));
            // The last two bytes start as zero and are then overwritten with the checksum of the
            // whole buffer, those zeros included, in ByteSwap's byte order.
            buffer = new byte[] { 0xFF, 0x02, 0x22, 0x00, 0x00, 0x12, 0x34, 0, 0 };
            Array.Copy(ByteSwap.GetBytes(m5e.Checksum(buffer, 0, buffer.Length)), 0, buffer, 7, 2);
            size = buffer.Length;
            M5eMessage m5eReply;
            Console.WriteLine("M5e reply {0}: unpacked {1}: {2}", Hex(buffer), m5e.Unpack(buffer, ref size, out m5eReply), m5eReply);
            buffer = SimplePacketizer.Pack(new byte[] { 0x10, 0x20, 0x30 });
            Console.WriteLine("Simple packet: {0}", Hex(buffer));

            // Communications over the in-memory transport: one reply, one time-out.
            var instrument = new Dvr2Instrument(300) { TransportLayer = new LoopbackTransport() };
            instrument.DebugCommsEvent += (sender, e) => Console.WriteLine("  {0}: {1}", e.Type, e.Text);
            Console.WriteLine("Communications: open {0}", instrument.Open());
            byte[] data = { 0x48, 0x69 };
            // The loopback answers ECHO with the same two bytes it was sent.
            ushort status = instrument.Request(LoopbackTransport.ECHO, ref data);
            Console.WriteLine("  echo: status {0}, data {1}", status, Hex(data));
            data = null;
            // Command 0x02 gets no reply, so this call waits out the timeout, and the status is
            // turned into text.
            status = instrument.Request(0x02, ref data);
            Console.WriteLine("  unanswered: status {0}: {1}", status, instrument.GetErrorMessage(status));
            instrument.Close();

            // DataPro folder.
            string path = "";
            // GetFolder fills path by ref. Its return value is printed as whether the folder
            // exists.
            bool exists = DataProFolders.GetFolder(DPFolder.Views, ref path, 1);
            Console.WriteLine("DataPro views folder: {0} (exists: {1})", path, exists);
        }
    }
}
