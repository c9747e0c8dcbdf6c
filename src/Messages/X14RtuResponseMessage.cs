namespace Melbeto.Communication.Modbus.Messages
{
    using System;
    using System.Linq;
    using DataTypes;
    using Protocols;

    /// <summary>
    /// Represents modbus X14 response message.
    /// </summary>
    public class X14RtuResponseMessage : IRtuResponseMessage
    {
        /// <summary>
        /// Fixed reference type written into every sub-request and sub-response.
        /// </summary>
        internal const int ReferenceTypeValue = 6;

        private static readonly ModbusRtuProtocol Protocol = ProtocolConservator.Rtu;

        private readonly byte add;
        private readonly byte dataLength;
        private readonly System.Collections.Generic.IEnumerable<X14RtuSubResponse> subResp;

        private readonly Word crc;
        private readonly int[] package;

        /// <summary>
        /// Initializes a new instance of
        /// <see cref="X14RtuResponseMessage"/> class.
        /// </summary>
        /// <param name="slaveAddress">Modbus slave address.</param>
        /// <param name="subResponses">Modbus MEI sub-responses.</param>
        public X14RtuResponseMessage(byte slaveAddress, params X14RtuSubResponse[] subResponses)
        {
            add = slaveAddress;
            subResp = subResponses;

            var length = 3; // Address, Function and Byte Count fields
            // The sum runs over each sub-response's GetSize, length byte included.
            int summaryDataLength = subResponses.Sum(resp => resp.GetSize());
            // The cast keeps only the low eight bits, so totals above 255 wrap.
            dataLength = (byte)summaryDataLength;
            // The buffer size follows the unwrapped sum, so every sub-response fits.
            length += summaryDataLength; // length with sub-requests

            var buffer = new int[length];
            buffer[0] = add;
            buffer[1] = (byte)Function;
            buffer[2] = dataLength;

            var i = 3;
            // Sub-responses are laid out back to back in the order given.
            foreach (X14RtuSubResponse response in subResponses)
            {
                var chunk = response.ToBytes();
                for (int j = 0; j < chunk.Length; j++, i++)
                {
                    buffer[i] = chunk[j];
                }
            }

            // The CRC covers the header and every sub-response.
            crc = new Word(Protocol.CalcCrc(buffer));
            package = Protocol.CreatePackage(buffer, crc);
        }

        /// <summary>
        /// Converts <see cref="X14RtuResponseMessage"/> to byte array.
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
        /// Gets sub-responses length in bytes.
        /// </summary>
        public byte DataLength => dataLength;

        /// <summary>
        /// Gets MEI sub-responses.
        /// </summary>
        public System.Collections.Generic.IEnumerable<X14RtuSubResponse> SubResponses => subResp;
    }
}
