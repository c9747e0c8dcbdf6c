namespace Melbeto.Communication.Modbus.Messages
{
    using System;
    using DataTypes;
    using Protocols;

    /// <summary>
    /// Represents a Modbus X14 MEI request message
    /// </summary>
    public class X14RtuRequestMessage : IRtuRequestMessage
    {
        /// <summary>
        /// All instances share one protocol object taken from ProtocolConservator when the type is
        /// first used.
        /// </summary>
        private static readonly ModbusRtuProtocol Protocol = ProtocolConservator.Rtu;

        private readonly byte add;
        private readonly byte byteCount;
        private readonly System.Collections.Generic.IEnumerable<X14RtuSubRequest> subReqs;

        private readonly Word crc;
        private readonly int[] package;

        /// <summary>
        /// Initializes a new instance of
        /// <see cref="X14RtuRequestMessage"/> class.
        /// </summary>
        /// <param name="slaveAddress">Modbus slave address.</param>
        /// <param name="subRequests">Modbus MEI sub-requests.</param>
        public X14RtuRequestMessage(byte slaveAddress, params X14RtuSubRequest[] subRequests)
        {
            this.add = slaveAddress;
            this.subReqs = subRequests;

            // Each sub-request takes seven bytes: reference type, then file number, record number
            // and record length, each high byte first.
            var length = 3; // Address, Function and Byte Count fields
            // Two sub-requests give 14 data bytes and a buffer of 17 before the CRC is added.
            var subRequestsLentgh = subRequests.Length * X14RtuSubRequest.ByteLength; // summary length of sub-requests
            // The cast keeps only the low eight bits, so 37 or more sub-requests (259 bytes and
            // up) wrap the byte count; the buffer is sized from the unwrapped length.
            byteCount = (byte)subRequestsLentgh;
            length += subRequestsLentgh; // length with sub-requests

            var buffer = new int[length];
            buffer[0] = add;
            buffer[1] = (byte)Function;
            buffer[2] = byteCount;

            var i = 3;
            for (int j = 0; j < subRequests.Length; j++)
            {
                X14RtuSubRequest subRequest = subRequests[j];
                // ReferenceType is written as given, with no cast to byte.
                buffer[i] = subRequest.ReferenceType;

                PairData<byte, byte> pairNum = DataConverter.ToBytes(subRequest.FileNumber);
                buffer[i + 1] = pairNum.Hight;
                buffer[i + 2] = pairNum.Low;

                PairData<byte, byte> pairRNum = DataConverter.ToBytes(subRequest.RecordNumber);
                buffer[i + 3] = pairRNum.Hight;
                buffer[i + 4] = pairRNum.Low;

                PairData<byte, byte> pairLen = DataConverter.ToBytes(subRequest.RecordLength);
                buffer[i + 5] = pairLen.Hight;
                buffer[i + 6] = pairLen.Low;

                i += X14RtuSubRequest.ByteLength;
            }

            // The CRC covers address, function, byte count and every sub-request, so any change to
            // the buffer has to come before this line.
            this.crc = new Word(Protocol.CalcCrc(buffer));
            this.package = Protocol.CreatePackage(buffer, crc);
        }

        /// <summary>
        /// Converts <see cref="X14RtuRequestMessage"/> to byte array.
        /// </summary>
        /// <returns>Whole binary package.</returns>
        public byte[] ToBytes()
        {
            // The package holds ints, and ToBytesWithCut turns it into the byte array that goes on
            // the wire.
            return DataConverter.ToBytesWithCut(package);
        }

        /// <summary>
        /// Converts request to int array.
        /// </summary>
        /// <returns>Request array.</returns>
        public int[] ToArray()
        {
            // The package is copied so callers cannot change the stored frame.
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
        public Functions Function => Functions.X14ReadFileRecord;

        /// <summary>
        /// Gets sub-requests length in bytes.
        /// </summary>
        public int ByteCount => byteCount;

        /// <summary>
        /// Gets MEI sub-requests.
        /// </summary>
        public System.Collections.Generic.IEnumerable<X14RtuSubRequest> SubRequests => subReqs;
    }
}
