using System;

namespace ValviDor.Framework.IO
{
    /// <summary>
    /// The standard CRC-32 (IEEE 802.3), computed by the System.IO.Hashing package.
    /// </summary>
    public static class CRC32
    {
        public static int Compute(byte[] buffer, int offset, int count)
        {
            return unchecked((int)System.IO.Hashing.Crc32.HashToUInt32(new ReadOnlySpan<byte>(buffer, offset, count)));
        }
    }
}
