/*
 * Computes the Modbus CRC-16 of a message given as an array or sequence of bytes or ints. Every
 * overload uses the same steps: start at 0xFFFF, fold each item into the register, shift it eight
 * times with the reflected polynomial 0xA001, then swap the two bytes of the result. The methods
 * share no state, so each call stands alone.
 */
namespace Melbeto.Communication.Modbus.Crc
{
    /// <summary>
    /// Class that calculates Crc16 value based on two bytes of Crc
    /// </summary>
    public static class Crc16
    {
        /// <summary>
        /// Calculates CRC.
        /// </summary>
        /// <param name="data">Data to calc.</param>
        /// <returns>Calculated CRC.</returns>
        public static ushort Calculate(byte[] data)
        {
            // The register starts at all ones. For empty input the loop never runs, and the swap
            // turns 0xFFFF back into 0xFFFF.
            int prevCrc = 0xffff;

            for (int i = 0, l = data.Length; i < l; i++)
            {
                byte ch = data[i];
                prevCrc ^= ch;
                // Each pass drops the register's low bit; when that bit was set, the register is
                // XORed with 0xA001, the bit-reversed form of polynomial 0x8005.
                for (int j = 0; j < 8; j++)
                {
                    int lowBit = prevCrc & 1;
                    prevCrc = prevCrc >> 1;
                    if (lowBit != 0)
                    {
                        prevCrc = prevCrc ^ 0xA001;
                    }
                }
            }

            // The swap moves the register's low byte into the high half, e.g. 0x4B37 becomes
            // 0x374B, so a caller writing the ushort high byte first sends the low CRC byte first,
            // as Modbus RTU frames order it.
            int l8 = (prevCrc << 8) & 0xFF00;
            int h8 = (prevCrc >> 8) & 0x00FF;
            prevCrc = l8 | h8;

            return (ushort)prevCrc;
        }

        /// <summary>
        /// Calculates CRC.
        /// </summary>
        /// <param name="data">Data to calc.</param>
        /// <returns>Calculated CRC.</returns>
        public static ushort Calculate(int[] data)
        {
            int prevCrc = 0xffff;

            for (int i = 0, l = data.Length; i < l; i++)
            {
                int ch = data[i];
                // Items are XORed whole rather than cut to eight bits, so a value outside 0 to 255
                // also changes bits above the register's low byte.
                prevCrc ^= ch;
                for (int j = 0; j < 8; j++)
                {
                    int lowBit = prevCrc & 1;
                    prevCrc = prevCrc >> 1;
                    if (lowBit != 0)
                    {
                        prevCrc = prevCrc ^ 0xA001;
                    }
                }
            }

            int l8 = (prevCrc << 8) & 0xFF00;
            int h8 = (prevCrc >> 8) & 0x00FF;
            prevCrc = l8 | h8;

            return (ushort)prevCrc;
        }

        /// <summary>
        /// Calculates CRC.
        /// </summary>
        /// <param name="data">Data to calc.</param>
        /// <returns>Calculated CRC.</returns>
        public static ushort Calculate(System.Collections.Generic.IEnumerable<int> data)
        {
            int prevCrc = 0xffff;

            // The sequence is enumerated once; a null sequence throws as soon as enumeration
            // starts.
            foreach (int ch in data)
            {
                prevCrc ^= ch;
                for (int j = 0; j < 8; j++)
                {
                    int lowBit = prevCrc & 1;
                    prevCrc = prevCrc >> 1;
                    if (lowBit != 0)
                    {
                        prevCrc = prevCrc ^ 0xA001;
                    }
                }
            }

            int l8 = (prevCrc << 8) & 0xFF00;
            int h8 = (prevCrc >> 8) & 0x00FF;
            prevCrc = l8 | h8;

            return (ushort)prevCrc;
        }

        /// <summary>
        /// Calculates CRC.
        /// </summary>
        /// <param name="data">Data to calc.</param>
        /// <returns>Calculated CRC.</returns>
        public static ushort Calculate(System.Collections.Generic.IEnumerable<byte> data)
        {
            int prevCrc = 0xffff;

            foreach (byte ch in data)
            {
                prevCrc ^= ch;
                for (int j = 0; j < 8; j++)
                {
                    int lowBit = prevCrc & 1;
                    prevCrc = prevCrc >> 1;
                    if (lowBit != 0)
                    {
                        prevCrc = prevCrc ^ 0xA001;
                    }
                }
            }

            int l8 = (prevCrc << 8) & 0xFF00;
            int h8 = (prevCrc >> 8) & 0x00FF;
            prevCrc = l8 | h8;

            return (ushort)prevCrc;
        }
    }
}
