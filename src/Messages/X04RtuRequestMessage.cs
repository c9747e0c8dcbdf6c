namespace Melbeto.Communication.Modbus.Messages
{
    using Melbeto.Communication.Modbus.DataTypes;
    using Melbeto.Communication.Modbus.Protocols;

    /// <summary>
    /// Represents request message with X04 function.
    /// </summary>
    public class X04RtuRequestMessage : IRtuRequestMessage
    {
        private static readonly ModbusRtuProtocol Protocol = ProtocolConservator.Rtu;
        readonly byte slaveAdrs;
        readonly Word startAddres;
        readonly Word quantity, crc;
        readonly int[] package;

        /// <summary>
        /// Creates X04 COMMAND MESSAGE
        /// </summary>
        /// <param name="slaveAdrs">SLAVE ADDRESS</param>
        /// <param name="startAddres">STARTING ADDRESS</param>
        /// <param name="quantity">QUANTITY OF REGISTERS</param>
        public X04RtuRequestMessage(byte slaveAdrs, Word startAddres, Word quantity)
        {
            this.slaveAdrs = slaveAdrs;
            this.startAddres = startAddres;
            this.quantity = quantity;

            var startBytes = DataConverter.ToBytes(this.startAddres);
            var quantBytes = DataConverter.ToBytes(this.quantity);

            // The checksum is computed over the six header and field bytes in wire order, then
            // appended to form the package.
            var crcArr = new int[]
                {
                    slaveAdrs,
                    (int) Function,
                    startBytes.Hight,
                    startBytes.Low,
                    quantBytes.Hight,
                    quantBytes.Low
                };

            // The CRC is fixed at construction from the field values. Since the fields are
            // readonly, the package never goes stale.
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
            // A copy is returned so that callers cannot alter the stored package.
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
                return this.slaveAdrs;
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
