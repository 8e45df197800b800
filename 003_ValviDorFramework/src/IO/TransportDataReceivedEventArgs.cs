/*
 * Event data pairing a received byte buffer with its count of valid bytes.
 */
using System;

namespace ValviDor.Framework.IO
{
    public class TransportDataReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// A field so Unpack can take it by ref and shrink it per packet.
        /// </summary>
        public int BufSize;
        private byte[] _buffer;

        public TransportDataReceivedEventArgs(byte[] buffer, int bufSize)
        {
            _buffer = buffer;
            BufSize = bufSize;
        }
        public byte[] Buffer { get { return _buffer; } }
    }
}
