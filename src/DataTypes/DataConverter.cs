using System;
using System.Collections.Generic;
using System.Linq;

namespace Melbeto.Communication.Modbus.DataTypes
{
    /// <summary>
    /// Provides data converting helpers.
    /// </summary>
    public static class DataConverter
    {
        /// <summary>
        /// Converts hight and low bytes to one word value.
        /// </summary>
        /// <param name="hight">The hight.</param>
        /// <param name="low">The low.</param>
        /// <returns>Converted value.</returns>
        public static Word ToWord(int hight, int low)
        {
            // Each int is truncated to its low eight bits before the bytes are combined.
            return ToWord((byte)hight, (byte)low);
        }

        /// <summary>
        /// Converts hight and low bytes to one word value.
        /// </summary>
        /// <param name="hight">The hight.</param>
        /// <param name="low">The low.</param>
        /// <returns>Converted value.</returns>
        public static Word ToWord(byte hight, byte low)
        {
            // The high byte is shifted into bits 8 to 15. For example, high 0x12 and low 0x34 give
            // 0x1234.
            return new Word(hight << 8 | low);
        }

        /// <summary>
        /// Splits byte values into tetrads.
        /// </summary>
        /// <param name="value">The value.</param>
        public static PairData<int, int> ToTetrads(byte value)
        {
            // The high nibble is masked and then shifted down. For example, 0xA7 gives (10, 7).
            int high = value & 0xf0;
            int low = value & 0x0f;
            return new PairData<int, int>(high >> 4, low);
        }

        /// <summary>
        /// Converts word to bytes.
        /// </summary>
        /// <param name="value">The value.</param>
        public static PairData<byte, byte> ToBytes(Word value)
        {
            return ToBytes(value.Value);
        }

        /// <summary>
        /// Converts ushort to bytes.
        /// </summary>
        /// <param name="value">The value.</param>
        public static PairData<byte, byte> ToBytes(ushort value)
        {
            // This is the big-endian split. For example, 0x1234 gives high 0x12 and low 0x34.
            var hight = (byte)(value >> 8);
            var low = (byte)(value);

            return new PairData<byte, byte>(hight, low);
        }

        /// <summary>
        /// The int is split into two 16-bit halves, each split into bytes. For example, 0x12345678
        /// gives (0x12, 0x34) and (0x56, 0x78).
        /// </summary>
        public static PairData<PairData<byte, byte>, PairData<byte, byte>> ToBytes(int value)
        {
            var hight = (ushort)(value >> 16);
            var low = (ushort)(value);

            var hightBytes = ToBytes(hight);
            var lowBytes = ToBytes(low);

            return new PairData<PairData<byte, byte>, PairData<byte, byte>>(hightBytes, lowBytes);
        }

        /// <summary>
        /// Returns the upper and lower 16 bits of the value. For example, 0x00010002 gives (1, 2).
        /// </summary>
        public static PairData<ushort, ushort> ToUShorts(int value)
        {
            var hight = (ushort)(value >> 16);
            var low = (ushort)(value);

            return new PairData<ushort, ushort>(hight, low);
        }

        /// <summary>
        /// Converts the ModBus Ascii characters to data bytes.
        /// </summary>
        /// <param name="chars">The ModBus Ascii characters.</param>
        /// <param name="convertToByte">The function that converts the character byte to [0, 16) data byte.</param>
        /// <returns>The data bytes.</returns>
        public static IList<int> FromTetradCodesToDataBytes(IList<int> chars, Func<int, int> convertToByte)
        {
            // Each character is mapped to a 0 to 15 value, and consecutive pairs are then packed
            // into bytes with the first value as the high nibble.
            var baytes = new int[chars.Count];

            for (int i = 0; i < chars.Count; i++)
            {
                baytes[i] = convertToByte.Invoke(chars[i]);
            }

            return Tetrads.ConcatIntoBytes(baytes);
        }

        /// <summary>
        /// Converts the data bytes to the ModBus Ascii character codes.
        /// </summary>
        /// <param name="bytes">The data bytes.</param>
        /// <param name="convertToCode">The function that converts the [0, 16) data bytes into characters codes.</param>
        /// <returns>The ModBus Ascii character codes.</returns>
        public static IList<int> FromDataBytesToTetradCodes(IList<int> bytes, Func<int, int> convertToCode)
        {
            // Each byte produces two tetrads, high first, so the result is twice as long as the
            // input.
            var tetrads = Tetrads.SplitIntoTetrads(bytes);
            var result = new int[tetrads.Count];

            for (int i = 0; i < tetrads.Count; i++)
            {
                result[i] = convertToCode.Invoke(tetrads[i]);
            }

            return result;
        }

        public static IEnumerable<Word> ToWords(IEnumerable<ushort> data)
        {
            // A null sequence yields an empty array rather than an exception.
            if (data == null)
                return new Word[0];

            var words = new Word[data.Count()];
            int i = 0;
            foreach (var value in data)
            {
                words[i] = new Word(value);
                i++;
            }
            return words;
        }

        /// <summary>
        /// Converts ModBus Ascii character byte to the [0, 16) data byte.
        /// </summary>
        /// <param name="chr">The ModBus Ascii character byte.</param>
        /// <returns>The data byte.</returns>
        public static int AsciiCharToByte(int chr)
        {
            // Codes above 0x40 are treated as letters, so 'A' (0x41) maps to 10. All other codes
            // are treated as digits, so '0' (0x30) maps to 0. Only uppercase hex letters are
            // covered.
            if (chr > 0x40)
            {
                return chr - 0x37;
            }
            else
            {
                return chr - 0x30;
            }
        }

        /// <summary>
        /// Converts the [0, 16) data byte to the ModBus Ascii character.
        /// </summary>
        /// <param name="value">The data byte.</param>
        /// <returns>The ModBus Ascii character.</returns>
        public static int ByteToAsciiChar(int value)
        {
            // Values 10 to 15 map to 'A' to 'F' (10 + 0x37 = 0x41), and values 0 to 9 map to '0'
            // to '9'.
            if (value > 0x09)
            {
                return value + 0x37;
            }
            else
            {
                return value + 0x30;
            }
        }

        #region Nested type: Tetrads

        static class Tetrads
        {
            public static IList<int> SplitIntoTetrads(IList<int> bytes)
            {
                var tetrads = new int[bytes.Count * 2];

                for (int i = 0, j = 0; i < bytes.Count; i++, j += 2)
                {
                    int highTetrad, lowTetrad;

                    SplitIntoTetrads(bytes[i], out highTetrad, out lowTetrad);

                    tetrads[j] = highTetrad;
                    tetrads[j + 1] = lowTetrad;
                }

                return tetrads;
            }

            public static IList<int> ConcatIntoBytes(IList<int> tetrads)
            {
                // An odd tetrad count rounds the length up. The last tetrad then fills only the
                // high nibble of the final byte, and the low nibble stays 0.
                var defLenght = tetrads.Count >> 1;

                if ((tetrads.Count & 1) == 1)
                    defLenght++;

                var bytes = new int[defLenght];

                for (int i = 0; i < tetrads.Count; i++)
                {
                    // Even positions fill the high nibble and odd positions the low nibble. For
                    // example, tetrads 1, 2 give 0x12.
                    bytes[i >> 1] |= (tetrads[i] & 0xf) << ((i & 1) == 0 ? 4 : 0);
                }

                return bytes;
            }

            static void SplitIntoTetrads(int value, out int highTetrad, out int lowTetrad)
            {
                // Only the low eight bits of the value are kept before splitting.
                var bits = Convert.ToByte(value & (0xff));

                byte high, low;

                SplitIntoTetrads(bits, out high, out low);

                highTetrad = high;
                lowTetrad = low;
            }

            static void SplitIntoTetrads(byte value, out byte highTetrad, out byte lowTetrad)
            {
                highTetrad = Convert.ToByte((value >> 4) & (0xf));
                lowTetrad = Convert.ToByte((value) & (0xf));
            }
        }

        #endregion

        #region Other

        /// <summary>
        /// Converts numbers to bytes
        /// </summary>
        public static byte[] ToBytesWithCut(this IEnumerable<int> ints)
        {
            var byteCount = ints.Count();
            var package = new byte[byteCount];
            var ind = 0;
            foreach (var i in ints)
            {
                package[ind] = (byte)i;
                ind++;
            }

            return package;
        }

        public static int[] ToInts(this IEnumerable<byte> bytes)
        {
            var byteCount = bytes.Count();
            var package = new int[byteCount];
            var ind = 0;
            foreach (var i in bytes)
            {
                package[ind] = i;
                ind++;
            }

            return package;
        }

        #endregion
    }
}
