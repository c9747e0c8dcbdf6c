namespace Melbeto.Communication.Modbus.Messages
{
    using System;
    using System.Linq;
    using DataTypes;
    using Protocols;

    /// <summary>
    /// Implements a modbus 0x03 function response message for RTU transport protocol.
    /// </summary>
    public sealed class X03RtuResponseMessage : IRtuResponseMessage
    {
        /// <summary>
        /// The function code is kept both as this constant and as the Function property.
        /// </summary>
        private const Functions MessageFunction = Functions.X03ReadHoldingRegisters;
        private static readonly ModbusRtuProtocol Protocol = ProtocolConservator.Rtu;

        private readonly byte addr;
        private readonly Word[] regsData;

        private readonly Word crc;
        private readonly int[] package;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="addr">Adress of a modbus slave.</param>
        /// <param name="registersData">Recieved registers data.</param>
        public X03RtuResponseMessage(byte addr, System.Collections.Generic.IEnumerable<Word> registersData)
        {
            this.addr = addr;
            // Registers are copied once, and ByteCount is derived from this array.
            this.regsData = System.Linq.Enumerable.ToArray(registersData);

            // ByteCount needs regsData, so this line has to stay after the assignment above; four
            // registers make a buffer of 11.
            var buffer = new int[3 + ByteCount];
            buffer[0] = addr;
            buffer[1] = (byte)Function;
            buffer[2] = ByteCount;

            // Each register is written high byte first, starting right after the byte count at
            // index 3.
            for (int i = 0, j = 3; i < regsData.Length; i++, j += 2)
            {
                Word word = regsData[i];
                PairData<byte, byte> wordPair = DataConverter.ToBytes(word);
                buffer[j] = wordPair.Hight;
                buffer[j + 1] = wordPair.Low;
            }

            // The CRC covers every byte placed so far.
            this.crc = new Word(Protocol.CalcCrc(buffer));
            this.package = Protocol.CreatePackage(buffer, this.crc);
        }

        /// <summary>
        /// Converts <see cref="X03RtuResponseMessage"/> to byte array.
        /// </summary>
        /// <returns>Whole binary package.</returns>
        public byte[] ToBytes()
        {
            return DataConverter.ToBytesWithCut(package);
        }

        /// <summary>
        /// Converts response to int array.
        /// </summary>
        /// <returns>Response array.</returns>
        public int[] ToArray()
        {
            var result = new int[package.Length];
            package.CopyTo(result, 0);

            return result;
        }

        /// <summary>
        /// Gets slave address.
        /// </summary>
        public byte Address => addr;

        /// <summary>
        /// Gets package CRC.
        /// </summary>
        public Word Crc => crc;

        /// <summary>
        /// Gets function code.
        /// </summary>
        public Functions Function => Functions.X03ReadHoldingRegisters;

        /// <summary>
        /// Gets information bytes count.
        /// </summary>
        public int ByteCount => regsData.Length * Word.SizeInBytes;

        /// <summary>
        /// Gets recieved data.
        /// </summary>
        public Word[] RegistersData => regsData;
    }
}
