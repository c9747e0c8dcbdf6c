using System.Collections.Generic;
using System.Linq;

namespace Melbeto.Communication.Modbus.Messages
{
    using Melbeto.Communication.Modbus.DataTypes;
    using Melbeto.Communication.Modbus.Protocols;

    /// <summary>
    /// Represents response message with X04 function.
    /// </summary>
    public class X04RtuResponseMessage : IRtuResponseMessage
    {
        private const Functions MessageFunction = Functions.X04ReadInputRegisters;
        private static readonly ModbusRtuProtocol Protocol = ProtocolConservator.Rtu;
        readonly byte addr;
        readonly Word[] regsData;
        readonly Word crc;
        readonly int[] package;

        /// <summary>
        /// Creates X04 RESPONSE MESSAGE
        /// </summary>
        /// <param name="addr">SLAVE ADDRESS</param>
        /// <param name="registersData">DATA</param>
        public X04RtuResponseMessage(byte addr, IEnumerable<Word> registersData)
        {
            this.addr = addr;
            // The registers are materialized once, so ByteCount and the frame come from the same
            // snapshot. A null sequence throws here.
            this.regsData = registersData.ToArray();
            // The frame holds three header bytes plus two bytes per register, before the checksum
            // is appended.
            var dataArr = new int[3 + this.ByteCount];
            dataArr[0] = addr;
            dataArr[1] = (int)Function;
            // ByteCount is stored in a single frame byte, so it is meaningful only while it fits
            // in eight bits; larger counts are truncated when serialized.
            dataArr[2] = this.ByteCount;

            for (int i = 0, j = 3; i < this.regsData.Length; i++, j += 2)
            {
                var bytes = DataConverter.ToBytes(this.regsData[i]);
                dataArr[j] = bytes.Hight;
                dataArr[j + 1] = bytes.Low;
            }

            // The checksum covers the header and all register bytes, and is appended last by
            // CreatePackage.
            this.crc = new Word(Protocol.CalcCrc(dataArr));
            this.package = Protocol.CreatePackage(dataArr, this.crc);
        }

        /// <summary>
        ///  CONVERTS TO BYTE
        /// </summary>
        /// <returns>BYTE REPRESENTATION</returns>
        public byte[] ToBytes()
        {
            return this.package.ToBytesWithCut();
        }

        /// <summary>
        /// Converts to int[]
        /// </summary>
        /// <returns>int[] REPRESENTATION</returns>
        public int[] ToArray()
        {
            var data = new int[this.package.Length];
            this.package.CopyTo(data, 0);
            return data;
        }

        /// <summary>
        /// Gets the address.
        /// </summary>
        public byte Address
        {
            get
            {
                return this.addr;
            }
        }

        /// <summary>
        /// Gets the CRC.
        /// </summary>
        public Word Crc
        {
            get
            {
                return this.crc;
            }
        }

        /// <summary>
        /// Gets the function.
        /// </summary>
        public Functions Function
        {
            get
            {
                return Functions.X04ReadInputRegisters;
            }
        }

        /// <summary>
        /// Gets the byte count.
        /// </summary>
        public int ByteCount
        {
            get
            {
                // Each register occupies two bytes.
                return this.regsData.Length * Word.SizeInBytes;
            }
        }

        /// <summary>
        /// Gets the registers data.
        /// </summary>
        public Word[] RegistersData
        {
            get
            {
                // The internal array is returned directly, so changing its elements does not
                // update the cached frame or CRC.
                return this.regsData;
            }
        }
    }
}
