/*
 * Builds each supported request and response message, turns it into bytes and parses those bytes
 * back. Each round trip checks that the device address, starting address, register count and data
 * survive. The X03 and X14 cases are also compared with fixed byte strings. The last test gives
 * the Try parsers frames that are each wrong in one way, and it expects the failure to be carried
 * in MessageParseResult instead of being thrown.
 */
namespace Melbeto.Communication.Modbus.Tests
{
    using System;
    using System.Linq;
    using Melbeto.Communication.Core;
    using Melbeto.Communication.Modbus.DataTypes;
    using Melbeto.Communication.Modbus.Messages;
    using Melbeto.Communication.Modbus.Protocols;
    using Xunit;

    public class MessageTests
    {
        /// <summary>
        /// 0xFFFF is the largest register value, so the round trips also cover a value that fills
        /// both bytes.
        /// </summary>
        private static readonly Word[] Words = { new Word(0x1234), new Word(7), new Word(0xFFFF) };

        [Fact]
        public void X03RequestAndResponseParseBack()
        {
            var request = new X03RtuRequestMessage(1, new Word(0), new Word(1));
            // The expected bytes end in 840A, the same CRC that the checksum tests compute for
            // this frame.
            Assert.Equal(Convert.FromHexString("010300000001840A"), request.ToBytes());
            var parsedRequest = MessageParser.ParseToX03RtuRequest(request.ToBytes());
            Assert.Equal((1, 0, 1), (parsedRequest.Address, (int)parsedRequest.StartingAddress, (int)parsedRequest.OuantityOfRegisters));

            var response = MessageParser.ParseToX03RtuResponse(new X03RtuResponseMessage(5, Words).ToBytes());
            Assert.Equal(5, response.Address);
            Assert.Equal(Words, response.RegistersData);
        }

        [Fact]
        public void X04RequestAndResponseParseBack()
        {
            var request = MessageParser.ParseToX04RtuRequest(new X04RtuRequestMessage(2, new Word(300), new Word(3)).ToBytes());
            Assert.Equal((2, 300, 3), (request.Address, (int)request.StartingAddress, (int)request.OuantityOfRegisters));

            var response = MessageParser.ParseToX04RtuResponse(new X04RtuResponseMessage(2, Words).ToBytes());
            Assert.Equal(Functions.X04ReadInputRegisters, response.Function);
            Assert.Equal(Words, response.RegistersData);
        }

        [Fact]
        public void X10RequestAndResponseParseBack()
        {
            var request = MessageParser.ParseToX10RtuRequest(new X10RtuRequestMessage(3, new Word(10), new Word(3), Words).ToBytes());
            Assert.Equal((3, 10, 3), (request.Address, (int)request.StartingAddress, (int)request.OuantityOfRegisters));
            Assert.Equal(Words, request.RegistersData);

            var response = MessageParser.ParseToX10RtuResponse(new X10RtuResponseMessage(3, new Word(10), new Word(3)).ToBytes());
            Assert.Equal((3, 10, 3), (response.Address, (int)response.StartingAddress, (int)response.OuantityOfRegisters));
        }

        [Fact]
        public void X14RequestAndResponseFollowTheFileRecordLayout()
        {
            // Each sub-request is given three words, and the encoded frame is compared as a whole
            // with the expected bytes.
            var request = new X14RtuRequestMessage(
                1,
                new X14RtuSubRequest(new Word(4), new Word(1), new Word(2)),
                new X14RtuSubRequest(new Word(3), new Word(9), new Word(2)));
            Assert.Equal(Convert.FromHexString("01140E0600040001000206000300090002F4FD"), request.ToBytes());

            var response = new X14RtuResponseMessage(
                1,
                new X14RtuSubResponse(new Word(0x0DFE), new Word(0x0020)),
                new X14RtuSubResponse(new Word(0x33CD), new Word(0x0040)));
            Assert.Equal(Convert.FromHexString("01140C05060DFE0020050633CD004079A1"), response.ToBytes());

            // TryParse wraps the message in a MessageParseResult, so the test casts Message to the
            // concrete response type; the sub-responses keep their order.
            var parsed = (X14RtuResponseMessage)MessageParser.TryParseToX14RtuResponse(response.ToBytes()).Message;
            Assert.Equal(
                new[] { new[] { 0x0DFE, 0x0020 }, new[] { 0x33CD, 0x0040 } },
                parsed.SubResponses.Select(sub => sub.RegistersData.Select(word => (int)word).ToArray()).ToArray());
        }

        [Fact]
        public void ParserReportsWrongFramesInTheResult()
        {
            // A null frame comes back as an ArgumentNullException inside the result rather than a
            // thrown exception.
            AssertFails<ArgumentNullException>(MessageParser.TryParseToX03RtuResponse(null));

            var badCrc = new X03RtuResponseMessage(1, Words).ToBytes();
            // Flipping the low bit of a data byte after the CRC was added makes the checksum check
            // fail.
            badCrc[4] ^= 1;
            AssertFails<MessageIsWrongException>(MessageParser.TryParseToX03RtuResponse(badCrc));
            // A valid X04 frame given to the X03 parser must be refused because of its function
            // code.
            AssertFails<MessageIsWrongException>(MessageParser.TryParseToX03RtuResponse(new X04RtuResponseMessage(1, Words).ToBytes()));
            // The frame declares four data bytes but carries only two.
            AssertFails<MessageIsWrongException>(MessageParser.TryParseToX04RtuResponse(Frame(1, 4, 4, 0, 1)));
            // The byte count is 3 for a quantity of 1, so it does not match two bytes per
            // register.
            AssertFails<MessageIsWrongException>(MessageParser.TryParseToX10RtuRequest(Frame(1, 0x10, 0, 0, 0, 1, 3, 0, 1, 2)));

            // A complete X03 request plus one extra value before the CRC; the Try parser reports
            // it, while ParseToX03RtuRequest throws the same exception type.
            var longRequest = Frame(1, 3, 0, 0, 0, 1, 0);
            AssertFails<MessageIsWrongException>(MessageParser.TryParseToX03RtuRequest(longRequest));
            Assert.Throws<MessageIsWrongException>(() => MessageParser.ParseToX03RtuRequest(longRequest));
        }

        private static byte[] Frame(params int[] data)
        {
            // Appends a valid CRC so that each malformed frame fails for its content, not its
            // checksum.
            return ProtocolConservator.Rtu.CreatePackage(data).ToBytesWithCut();
        }

        private static void AssertFails<TException>(MessageParseResult result)
        {
            // Assert.IsType requires the exact exception type, not a derived one.
            Assert.False(result.IsParseSuccess);
            Assert.IsType<TException>(result.Exception);
        }
    }
}
