/*
 * Computes a one-byte checksum as the two's complement of the input sum, so that adding it to the
 * sum gives zero modulo 256. The four overloads differ only in whether they take arrays or
 * sequences of bytes or ints.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melbeto.Communication.Modbus.Crc
{
    public static class LrcCrc
    {
        public static byte Calculate(byte[] data)
        {
            int lrc = 0;
            for (int i = 0; i < data.Length; i++)
                lrc = lrc + data[i];
            // For example, bytes 0x01 and 0x03 sum to 4, and -4 & 0xFF gives 0xFC; then 4 + 0xFC =
            // 0x100, which is zero in the low byte.
            return (byte)((-lrc) & 0xFF);
        }

        public static byte Calculate(int[] data)
        {
            int lrc = 0;
            for (int i = 0; i < data.Length; i++)
                lrc = lrc + data[i];
            return (byte)((-lrc) & 0xFF);
        }

        public static byte Calculate(IEnumerable<int> data)
        {
            int lrc = data.Sum();
            return (byte)((-lrc) & 0xFF);
        }

        public static byte Calculate(IEnumerable<byte> data)
        {
            int lrc = data.Select(b => (int)b).Sum();
            return (byte)((-lrc) & 0xFF);
        }
    }
}
