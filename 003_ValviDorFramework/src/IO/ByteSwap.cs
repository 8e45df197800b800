using System;

namespace ValviDor.Framework.IO
{
    /// <summary>
    /// Big-endian (network order) conversions, whatever the host byte order.
    /// </summary>
    public static class ByteSwap
    {
        public static byte[] GetBytes(UInt16 value)
        {
            return new byte[] { (byte)(value >> 8), (byte)value };
        }

        public static UInt16 ToUInt16(byte[] value, int index)
        {
            return (UInt16)((value[index] << 8) | value[index + 1]);
        }
    }
}
