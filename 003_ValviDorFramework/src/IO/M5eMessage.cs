using System;

namespace ValviDor.Framework.IO
{
    /// <summary>
    /// M5e and SVM23 message as defined by the TVM156 IDD
    /// </summary>
    public class M5eMessage : IMessage
    {
        /// <summary>
        /// Message length
        /// </summary>
        byte len;
        /// <summary>
        /// Message Command
        /// </summary>
        byte cmd;
        /// <summary>
        /// Message status
        /// </summary>
        UInt16 status;
        /// <summary>
        /// Message data
        /// </summary>
        byte[] data;
        /// <summary>
        /// Message crc
        /// </summary>
        UInt16 crc;

        /// <summary>
        /// Command byte used by RecvMessage to match a reply to the request sent.
        /// </summary>
        public byte Command
        {
            get { return cmd; }
            set { cmd = value; }
        }

        public byte[] Data
        {
            get { return data; }
            set { data = value; }
        }

        public UInt16 Status
        {
            get { return status; }
            set { status = value; }
        }

        public UInt16 Checksum
        {
            get { return crc; }
            set { crc = value; }
        }

        /// <summary>
        /// Holds the data byte count from the packet header, so it excludes the command, status and
        /// CRC bytes.
        /// </summary>
        public byte Length
        {
            get { return len; }
            set { len = value; }
        }

        /// <summary>
        /// Gets a descriptive error message for an error code.
        /// </summary>
        /// <param name="code">M5e/SVM23 error code.</param>
        /// <returns>String error message</returns>
        public string GetErrorMessage(UInt16 code)
        {
            string msg = ErrorCodes.GetMessage(code);
            // Formats as, for example, "Error code 0x0064 Timed out waiting for command response"
            // for code 100.
            return String.Format("Error code 0x{0:X4} {1}", code, msg);
        }

        public override string ToString()
        {
            string s = "";
            if (data != null && data.Length > 0)
                foreach (byte b in data)
                    s += b.ToString("X2") + " ";
            // Fields appear in wire order: length, command, status, data bytes, then the CRC.
            return String.Format("{0:X2} {1:X2} {2:X4} {3}CRC:{4:X4}",
                len, cmd, status, s, crc);
        }

    }
}
