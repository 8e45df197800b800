using System;

namespace ValviDor.Framework.IO
{
    /// <summary>
    /// Shared status codes: 0 means success, and codes 100 and up are raised by this library itself
    /// rather than reported by an instrument.
    /// </summary>
    public static class ErrorCodes
    {
        // General error codes
        public const UInt16 STATUS_OK = 0;
        /// <summary>
        /// Also used by DVR2Packetizer for any reply whose status byte is not the success value.
        /// </summary>
        public const UInt16 STATUS_FAILED = 1;
        public const UInt16 STATUS_RESPONSE_TIMEOUT = 100;
        public const UInt16 STATUS_PORT_NOT_OPEN = 101;
        public const UInt16 STATUS_DATA_LENGTH_INCORRECT = 102;
        public const UInt16 STATUS_DATA_CORRUPT = 103;

        /// <summary>
        /// Gets a descriptive string of error codes, both general and specific.
        /// </summary>
        /// <param name="code">The error code to get the message for.</param>
        /// <returns>String error message associated with the code.</returns>
        public static string GetMessage(UInt16 code)
        {
            // Codes not listed below return an empty string, so callers still get the hex code but
            // no text.
            string message = "";
            switch (code)
            {
                case STATUS_OK:
                    message = "No error";
                    break;
                case STATUS_FAILED:
                    message = "Command failed";
                    break;
                case STATUS_RESPONSE_TIMEOUT:
                    message = "Timed out waiting for command response";
                    break;
                case STATUS_PORT_NOT_OPEN:
                    message = "Com port not open";
                    break;
                case STATUS_DATA_LENGTH_INCORRECT:
                    message = "Command data length incorrect";
                    break;
                case STATUS_DATA_CORRUPT:
                    message = "Command data corrupt";
                    break;
            }
            return message;
        }
    }
}
