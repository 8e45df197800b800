/*
 * Tests the gateway definition file type against the fixed definition text in Gateway. Each test
 * parses that text through Load, which hands it to the shared DefinitionFileTests.Load. The first
 * test validates the file, edits it, writes it to a temporary file and parses the result again.
 * UniqueIDs gathers the unique IDs of every channel item, so the test can check they stay distinct
 * after each edit. The other tests check how bit masks map onto a Motorola channel, and which
 * errors Validate reports for altered copies of the fixture made by string replacement.
 */
using System.IO;
using System.Linq;
using ValviDor.Framework.DataPro;
using Xunit;

namespace ValviDorFramework.Tests
{
    public class GatewayFileTests
    {
        /// <summary>
        /// Numbers between a HEX line and the next DECIMAL line are read as hex: CAN_MSG 100 gives
        /// ID 0x100 (the first test asserts this), and BIT_MASK LAUNCH 00 01 is one bit at relative
        /// bit 0 of FLAGS.
        /// </summary>
        const string Gateway = @"NEW_DEFINITION
CANGWBAUD 500
[CHANNELS]
CHANNEL RPM
CHANNEL GEAR
CHANNEL FLAGS
[BIT_CHANNELS]
HEX
BIT_CH FLAGS
BIT_MASK LAUNCH 00 01
DECIMAL
[SCALINGS]
SCALING RPM-rpm AX+B 0 20000 2 0 0 20000 20000
SCALING GEAR NO_SCALING 0 6
SCALING FLAGS-bit NO_SCALING 0 255
[INPUTS]
CAN_INPUT RPM NONE
CAN_INPUT GEAR NONE
CAN_INPUT FLAGS NONE
[CAN_MSGS]
HEX
CAN_MSG 101
CAN_CH RPM 00 10
CAN_MSG 100
CAN_CH GEAR 10 08 1
CAN_CH FLAGS 0C 08 0
DECIMAL
DONE";

        static GatewayFile Load(string text)
        {
            return DefinitionFileTests.Load<GatewayFile>(text);
        }

        /// <summary>
        /// Joins the channel items of all CAN messages with those of all bit channels. For the
        /// fixture that is RPM, GEAR and FLAGS plus the LAUNCH mask, so four IDs.
        /// </summary>
        static int[] UniqueIDs(GatewayFile gw)
        {
            return gw.CanMessages.SelectMany(m => m.Items).OfType<IChannelItem>()
                .Concat(gw.BitChannels.SelectMany(b => b.Items).OfType<IChannelItem>()).Select(c => c.UniqueID).ToArray();
        }

        [Fact]
        public void ReadValidateEditAndWrite()
        {
            GatewayFile gw = Load(Gateway);
            // Validate returns a count of errors, so 0 means the fixture breaks no rule.
            Assert.Equal(0, gw.Validate());
            // Messages are sorted by ID; the first channel of the first message is Motorola.
            var first = (CanMessageItem)gw.CanMessages[0];
            Assert.Equal(0x100u, first.ID);
            Assert.Equal(ByteFormat.Motorola, gw.DefaultFormat);
            int[] ids = UniqueIDs(gw);
            Assert.Equal(4, ids.Length);
            Assert.Equal(ids.Length, ids.Distinct().Count());

            // RPM fills bits 0x00 to 0x0F of message 0x101, so the clone is moved to start at bit
            // 0x10, just after it, before it is added to CanMessages[1]. After the clone and add,
            // RPM2 has a scaling named RPM2-rpm, following the name pattern of RPM's scaling.
            CanChannelItem rpm2 = gw.CloneCanChannel(gw.FindCanChannel(gw.CanMessages, "RPM"), "RPM2");
            rpm2.StartBit = 0x10;
            gw.AddChannel(gw.CanMessages[1], rpm2);
            // The mask takes GetBitMaskStartBit as a delegate so it can work out its absolute bits
            // from its channel. Relative bits 3 and 4 stay clear of LAUNCH at relative bit 0.
            var mask = new BitMaskItem(gw.GetBitMaskStartBit) { Name = "PIT", RelStartBit = 3, BitCount = 2 };
            gw.AddBitChannel(gw.GetBitChannel("FLAGS"), mask, first);
            Assert.Equal("RPM2-rpm", gw.GetScalingNames("RPM2")[0]);
            Assert.Equal(0, gw.Validate());
            ids = UniqueIDs(gw);
            // RPM2 and PIT raise the four IDs to six, and all must still differ.
            Assert.Equal(6, ids.Length);
            Assert.Equal(ids.Length, ids.Distinct().Count());

            string path = Path.GetTempFileName();
            try
            {
                // Write reports success as a bool. The text it writes must hold the baud rate, the
                // new scaling and PIT in hex (03 02), and must validate again once read back.
                Assert.True(gw.Write(path, true));
                string text = File.ReadAllText(path);
                Assert.Contains("CANGWBAUD 500", text);
                Assert.Contains("SCALING RPM2-rpm AX+B", text);
                Assert.Contains("BIT_MASK PIT 03 02", text);
                GatewayFile back = Load(text);
                Assert.Equal(0, back.Validate());
                // Channels read back from the written file come out ordered by name.
                Assert.Equal(new[] { "FLAGS", "GEAR", "RPM", "RPM2" }, back.Channels.OfType<ChannelItem>().Select(c => c.Name));
                Assert.Contains(back, i => i.ToString() == "CANGWBAUD 500");
            }
            finally
            {
                // Runs even when an assertion fails, so the temporary file is always removed.
                File.Delete(path);
            }
        }

        [Fact]
        public void BitMasksFollowTheMotorolaLayoutOfTheirChannel()
        {
            GatewayFile gw = Load(Gateway);
            CanChannelItem flags = gw.FindCanChannel(gw.CanMessages, "FLAGS");
            // FLAGS starts at bit 12 and is 8 bits long in Motorola layout. Relative bits 0 to 3
            // land on bits 12 to 15, and relative bits 4 to 7 wrap to bits 0 to 3, giving 0xF00F.
            Assert.Equal(0xF00FUL, flags.DataBitMap);
            // Relative bits 3 and 4 of a Motorola channel starting at bit 12 are bits 15 and 0.
            var pit = new BitMaskItem(gw.GetBitMaskStartBit) { Name = "PIT", RelStartBit = 3, BitCount = 2 };
            // Adding straight to Items is enough for DataBitMap to resolve through the start-bit
            // delegate.
            gw.GetBitChannel("FLAGS").Items.Add(pit);
            Assert.Equal(0x8001UL, pit.DataBitMap);
            Assert.False(gw.BitChannelOverlapsExist(flags, pit, "PIT"));
            var launch = (BitMaskItem)gw.GetBitChannel("FLAGS").Items["LAUNCH"];
            // LAUNCH at relative bit 0 maps to absolute bit 12, that is 0x1000.
            Assert.Equal(0x1000UL, launch.DataBitMap);
            pit.RelStartBit = 0;
            // Relative bit 0 is LAUNCH's bit, so a two-bit mask starting there collides with it.
            Assert.True(gw.BitChannelOverlapsExist(flags, pit, "PIT"));
            pit.RelStartBit = 7;
            // Starting at relative bit 7, a two-bit mask would need relative bit 8 of an eight-bit
            // channel; this is reported too.
            Assert.True(gw.BitChannelOverlapsExist(flags, pit, "PIT"));
        }

        [Fact]
        public void ValidateReportsEachBrokenRule()
        {
            // Adds TPS to message 0x101 at bit 8 with 0x11 = 17 bits, which overlaps RPM and has
            // no CHANNEL, INPUT or SCALING line. It also adds a second message with ID 0x100
            // holding GEAR2.
            GatewayFile gw = Load(Gateway.Replace("CAN_CH RPM 00 10", "CAN_CH RPM 00 10\nCAN_CH TPS 08 11")
                .Replace("CAN_MSG 100", "CAN_MSG 100\nCAN_CH GEAR2 20 08\nCAN_MSG 100"));
            // Errors are counted across all items, eleven in total for this altered text.
            Assert.Equal(11, gw.Validate());
            CanChannelItem tps = gw.FindCanChannel(gw.CanMessages, "TPS");
            // TPS gets five errors, listed in this order, including the 17-bit width check.
            Assert.Equal(new[] { "Channel overlaps another in the CAN data.", "No CHANNEL statement exists.",
                "No INPUT statement exists.", "No SCALING statement exists.", "Channel exceeds 16 bits." }, tps.Errors.Cast<string>());
            Assert.Contains("Duplicate message CAN ID exists.", gw.CanMessages[0].ErrorList);
            Assert.Contains("Channel overlaps", gw.FindCanChannel(gw.CanMessages, "RPM").ErrorList);

            var noInputs = new GatewayFile();
            // Read returns false when the text ends before the [INPUTS] section.
            Assert.False(noInputs.Read(new StreamReader(new MemoryStream(System.Text.Encoding.ASCII.GetBytes(
                Gateway.Substring(0, Gateway.IndexOf("[INPUTS]")) + "DONE")))));
        }
    }
}
