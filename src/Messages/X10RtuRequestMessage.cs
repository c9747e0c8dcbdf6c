namespace Melbeto.Communication.Modbus.Messages
{
    using System;
    using DataTypes;
    using Protocols;

    /// <summary>
    /// Implements a modbus 0x10 function request message for RTU transport protocol.
    /// </summary>
    public sealed class X10RtuRequestMessage : IRtuRequestMessage
    {
        /// <summary>
        /// All instances share one protocol object taken from ProtocolConservator.
        /// </summary>
        private static readonly ModbusRtuProtocol Protocol = ProtocolConservator.Rtu;

        private readonly byte add;
        private readonly Word startAddres;
        private readonly Word quantity;
        private readonly Word[] regsData;

        private readonly Word crc;
        private readonly int[] package;

        /// <summary>
        /// Initializes a new instance of the <see cref="X10RtuRequestMessage"/> class.
        /// </summary>
        /// <param name="add">Slave address of modbus device.</param>
        /// <param name="startAddres">Address of first holding register in a modbus device.</param>
        /// <param name="quantity">Quantity of holding registers that must recieved from modbus device.</param>
        /// <param name="registersData">Data to write.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="registersData"/> argument is null.</exception>
        public X10RtuRequestMessage(byte add, Word startAddres, Word quantity, System.Collections.Generic.IEnumerable<Word> registersData)
        {
            if (registersData == null)
            {
                throw new ArgumentNullException("registersData");
            }

            // The registers are copied into an array once, so later changes to the caller's
            // sequence do not reach this message.
            this.regsData = System.Linq.Enumerable.ToArray(registersData);
            this.add = add;
            this.startAddres = startAddres;
            // The quantity is stored as given and is never checked against the number of registers
            // actually supplied.
            this.quantity = quantity;

            PairData<byte, byte> startAddresBytes = DataConverter.ToBytes(this.startAddres);
            PairData<byte, byte> quantityBytes = DataConverter.ToBytes(this.quantity);
            int regsDataLength = regsData.Length * Word.SizeInBytes;

            // Seven header bytes: address, function, start address (2), quantity (2) and byte
            // count.
            var buffer = new int[7 + regsDataLength];
            buffer[0] = add;
            buffer[1] = (byte)Function;
            buffer[2] = startAddresBytes.Hight;
            buffer[3] = startAddresBytes.Low;
            buffer[4] = quantityBytes.Hight;
            buffer[5] = quantityBytes.Low;
            // Three registers give a byte count of 6 and a buffer of 13 before the CRC.
            buffer[6] = regsDataLength;

            // i walks the registers while j walks the buffer, two bytes for each register, high
            // byte first.
            for (int i = 0, j = 7; i < regsData.Length; i++, j += 2)
            {
                Word datum = regsData[i];
                PairData<byte, byte> datumBytes = DataConverter.ToBytes(datum);

                buffer[j] = datumBytes.Hight;
                buffer[j + 1] = datumBytes.Low;
            }

            // The CRC has to be computed after every data byte is in place.
            this.crc = new Word(Protocol.CalcCrc(buffer));
            this.package = Protocol.CreatePackage(buffer, this.crc);
        }

        /// <summary>
        /// Gets register data of request.
        /// </summary>
        public Word[] RegistersData => regsData;

        /// <summary>
        /// Converts <see cref="X10RtuRequestMessage"/> to byte array.
        /// </summary>
        /// <returns>Whole binary package.</returns>
        public byte[] ToBytes()
        {
            return DataConverter.ToBytesWithCut(package);
        }

        /// <summary>
        /// Converts request to int array.
        /// </summary>
        /// <returns>Request array.</returns>
        public int[] ToArray()
        {
            // The copy keeps callers from changing the stored frame.
            var result = new int[package.Length];
            package.CopyTo(result, 0);

            return result;
        }

        /// <summary>
        /// Gets slave address.
        /// </summary>
        public byte Address => add;

        /// <summary>
        /// Gets package CRC.
        /// </summary>
        public Word Crc => crc;

        /// <summary>
        /// Gets function code.
        /// </summary>
        public Functions Function => Functions.X10WriteMultipleRegisters;

        /// <summary>
        /// Gets starting write address.
        /// </summary>
        public Word StartingAddress => startAddres;

        /// <summary>
        /// Gets quantity of writing registers.
        /// </summary>
        public Word OuantityOfRegisters => quantity;
    }
}
