using System;

namespace ValviDor.Framework.IO
{
    /// <summary>
    /// Message format as defined by the DVR 2 IDD
    /// </summary>
    public class DVR2Message : IMessage
    {
        /// <summary>
        /// Message node ID
        /// </summary>
        public byte ID;

        /// <summary>
        /// Message length
        /// </summary>
        UInt16 len;
        /// <summary>
        /// Message command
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
        /// Message CRC
        /// </summary>
        int crc;

        /// <summary>
        /// Caps trace output at 32 data bytes, after which "..." is appended.
        /// </summary>
        const int MAX_DATA_STRING = 32;

        /// <summary>
        /// DVR2 message command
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

        /// <summary>
        /// DVR2 message status
        /// </summary>
        public UInt16 Status
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// DVR2 message CRC (or checksum)
        /// </summary>
        public int Checksum
        {
            get { return crc; }
            set { crc = value; }
        }

        /// <summary>
        /// DVR2 message length
        /// </summary>
        public UInt16 Length
        {
            get { return len; }
            set { len = value; }
        }

        /// <summary>
        /// Unlike M5eMessage, the hex code is written without the 0x prefix.
        /// </summary>
        public string GetErrorMessage(UInt16 code)
        {
            string msg = ErrorCodes.GetMessage(code);
            return String.Format("Error code {0:X4} {1}", code, msg);
        }
        public override string ToString()
        {
            string s = "";
            if (data != null && data.Length > 0)
            {
                int n = Math.Min(data.Length, MAX_DATA_STRING);
                for (int i = 0; i < n; i++)
                    s += data[i].ToString("X2") + " ";
                if (n < data.Length)
                    s += "...";
            }
            // The length shown is the raw wire value, which counts the command and status bytes as
            // well as the data.
            return String.Format("{0:X4} {1:X2} {2}CRC:{3:X8}",
                len, cmd, s, crc);
        }



    }
}
