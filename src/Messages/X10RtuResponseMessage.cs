namespace Melbeto.Communication.Modbus.Messages
{
    using Melbeto.Communication.Modbus.DataTypes;
    using Melbeto.Communication.Modbus.Protocols;

    /// <summary>
    /// Represents response message with X10 function.
    /// </summary>
    public sealed class X10RtuResponseMessage : IRtuResponseMessage
    {
        private static readonly ModbusRtuProtocol Protocol = ProtocolConservator.Rtu;
        readonly byte add;
        readonly Word startAddres;
        readonly Word quantity, crc;
        readonly int[] package;

        /// <summary>
        /// Creates X10 RESPONSE MESSAGE
        /// </summary>
        /// <param name="add">SLAVE ADDRESS</param>
        /// <param name="startAddres">STARTING ADDRESS</param>
        /// <param name="quantity">QUANTITY OF REGISTERS</param>
        public X10RtuResponseMessage(byte add, Word startAddres, Word quantity)
        {
            this.add = add;
            this.startAddres = startAddres;
            this.quantity = quantity;

            var startBytes = DataConverter.ToBytes(this.startAddres);
            var quantBytes = DataConverter.ToBytes(this.quantity);

            // The echo frame mirrors the request header, and the checksum covers address,
            // function, start and quantity in wire order.
            var crcArr = new int[]
                {
                    add,
                    (int) Function,
                    startBytes.Hight,
                    startBytes.Low,
                    quantBytes.Hight,
                    quantBytes.Low
                };

            // The CRC and package are computed once here, so every later serialization returns the
            // same frame.
            this.crc = new Word(Protocol.CalcCrc(crcArr));
            this.package = Protocol.CreatePackage(crcArr, this.crc);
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
            // Returns a copy so that the cached frame stays unchanged.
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
                return this.add;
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
                return Functions.X10WriteMultipleRegisters;
            }
        }

        /// <summary>
        /// Gets the starting address.
        /// </summary>
        public Word StartingAddress
        {
            get
            {
                return this.startAddres;
            }
        }

        /// <summary>
        /// Gets the ouantity of registers.
        /// </summary>
        public Word OuantityOfRegisters
        {
            get
            {
                return this.quantity;
            }
        }
    }
}
