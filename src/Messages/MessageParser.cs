/*
 * Turns raw RTU frames into typed request and response messages for function codes x03, x04, x10
 * and x14. Each TryParse method first checks for null input, then asks the shared RTU protocol
 * instance whether the frame is valid, then checks the function byte and the length or byte count.
 * The first failure is returned as an exception inside a MessageParseResult rather than thrown.
 * The ParseTo methods wrap the x03, x04 and x10 TryParse methods: they throw the stored exception
 * or cast the stored message. Register values are rebuilt from byte pairs with the high byte
 * first, using DataConverter.ToWord.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melbeto.Communication.Core;

namespace Melbeto.Communication.Modbus.Messages
{
    using Melbeto.Communication.Modbus.DataTypes;
    using Melbeto.Communication.Modbus.Protocols;

    /// <summary>
    /// Provides messages parsing.
    /// </summary>
    public static class MessageParser
    {
        /// <summary>
        /// Parses messages.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns>Parsed message.</returns>
        public static X03RtuResponseMessage ParseToX03RtuResponse(byte[] response)
        {
            // Every return path of the TryParse method sets exactly one of exception or message,
            // so when IsException is false the cast below receives the X03 response it built.
            var res = TryParseToX03RtuResponse(response);

            if(res.IsException)
                throw res.Exception;

            return (X03RtuResponseMessage)res.Message;
        }

        /// <summary>
        /// Parses messages.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>Parsed message.</returns>
        public static X03RtuRequestMessage ParseToX03RtuRequest(byte[] request)
        {
            var res = TryParseToX03RtuRequest(request);

            if (res.IsException)
                throw res.Exception;

            return (X03RtuRequestMessage)res.Message;
        }

        /// <summary>
        /// Parses messages.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns>Parsed message.</returns>
        public static X04RtuResponseMessage ParseToX04RtuResponse(byte[] response)
        {
            var res = TryParseToX04RtuResponse(response);

            if (res.IsException)
                throw res.Exception;

            return (X04RtuResponseMessage)res.Message;
        }

        /// <summary>
        /// Parses messages.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>Parsed message.</returns>
        public static X04RtuRequestMessage ParseToX04RtuRequest(byte[] request)
        {
            var res = TryParseToX04RtuRequest(request);

            if (res.IsException)
                throw res.Exception;

            return (X04RtuRequestMessage)res.Message;
        }

        /// <summary>
        /// Parses messages.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>Parsed message.</returns>
        public static X10RtuRequestMessage ParseToX10RtuRequest(byte[] request)
        {
            var res = TryParseToX10RtuRequest(request);

            if (res.IsException)
                throw res.Exception;

            return (X10RtuRequestMessage)res.Message;
        }

        /// <summary>
        /// Parses messages.
        /// </summary>
        /// <param name="request">The response.</param>
        /// <returns>Parsed message.</returns>
        public static X10RtuResponseMessage ParseToX10RtuResponse(byte[] request)
        {
            var res = TryParseToX10RtuResponse(request);

            if (res.IsException)
                throw res.Exception;

            return (X10RtuResponseMessage)res.Message;
        }

        /// <summary>
        /// Parses to x03 rtu response.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns>Parse result.</returns>
        public static MessageParseResult TryParseToX03RtuResponse(byte[] response)
        {
            // A null frame is reported through the result instead of being thrown, in the same way
            // as every other rejection in this method.
            if (response == null)
                return new MessageParseResult(new ArgumentNullException("response"));

            // The int copy is used only for the protocol validity check; the byte array itself is
            // indexed in the steps that follow.
            var ints = response.ToInts();

            // Frames that the shared RTU protocol instance rejects stop here with a generic
            // message, before the function byte is examined.
            if (!ProtocolConservator.Rtu.IsValid(ints))
                return new MessageParseResult(new MessageIsWrongException("Rtu x03 response message is not correct."));

            var addr = response[0]; 

            // The function byte is compared with the enum's numeric value, and on a mismatch the
            // received code is put into the exception text.
            if (response[1] != (int)Functions.X03ReadHoldingRegisters)
                return new MessageParseResult(new MessageIsWrongException(
                    "Rtu x03 response message is not correct, Function is " + response[1]));

            // Five bytes are framing: address, function, byte count and the two trailing checksum
            // bytes. So a nine-byte frame leaves four data bytes, at indexes 3 to 6.
            var data = new int[response.Length - 5];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = response[i + 3];
            }
            // The declared byte count in byte 2 must equal the number of data bytes actually
            // present; in the nine-byte example it must be 4.
            if (response[2] != data.Length)
                return new MessageParseResult(new MessageIsWrongException(
                    "Rtu x03 response message is not correct, ByteCount not equals data length."));

            var dataLenght = response.Length - 5;
            // Each register takes two bytes, so an odd data length cannot be split into whole
            // words and is rejected.
            if (dataLenght % 2 != 0)
                return new MessageParseResult(new MessageIsWrongException(
                    "Rtu x03 response data message is not even the size."));

            var regsData = new Word[dataLenght / 2];
            // Each register is built from a high byte followed by a low byte, starting at index 3.
            // Bytes 0x12 and 0x34 become the word 0x1234, and four data bytes yield two registers.
            for (int i = 0, j = 3; i < regsData.Length; i++, j += 2)
            {
                regsData[i] = DataConverter.ToWord(response[j], response[j + 1]);
            }

            // Only a frame that has passed every check above reaches the message constructor.
            return new MessageParseResult(new X03RtuResponseMessage(addr, regsData));
        }

        /// <summary>
        /// Parses to x03 rtu request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>Parse result.</returns>
        public static MessageParseResult TryParseToX03RtuRequest(byte[] request)
        {
            // Uses the same null, validity and function checks as the response parser, but expects
            // the read request's function code.
            if (request == null)
                return new MessageParseResult(new ArgumentNullException("request"));

            var ints = request.ToInts();

            if (!ProtocolConservator.Rtu.IsValid(ints))
                return new MessageParseResult(new MessageIsWrongException("Rtu x03 request message is not correct."));

            var addr = request[0]; 

            if (request[1] != (int)Functions.X03ReadHoldingRegisters)
                return new MessageParseResult(new MessageIsWrongException(
                    "Rtu x03 request message is not correct, Function is " + request[1]));

            // A read request always has exactly eight bytes: address, function, two address bytes,
            // two quantity bytes and two checksum bytes.
            if (request.Length != 8)
                return new MessageParseResult(new MessageIsWrongException(
                    "Rtu x03 request message is not correct, package bytes is " + request.Length));

            // Bytes 2-3 hold the starting address and bytes 4-5 the register count, each high byte
            // first; bytes 6-7 are not read here.
            var startingAdr = DataConverter.ToWord(request[2], request[3]);
            var quantityOfRegs = DataConverter.ToWord(request[4], request[5]);

            return new MessageParseResult(new X03RtuRequestMessage(addr, startingAdr, quantityOfRegs));
        }

        /// <summary>
        /// Parses to x04 rtu response.
        /// </summary>
        /// <param name="response">The response.</param>
        public static MessageParseResult TryParseToX04RtuResponse(byte[] response)
        {
            // Mirrors the x03 response parser step by step, differing only in the expected
            // function code and the message type built; the same five framing bytes and the
            // even-length rule apply.
            if (response == null)
                return new MessageParseResult(new ArgumentNullException("response"));

            var ints = response.ToInts();

            if (!ProtocolConservator.Rtu.IsValid(ints))
                return new MessageParseResult(new MessageIsWrongException("Rtu x04 response message is not correct."));

            var addr = response[0];

            if (response[1] != (int)Functions.X04ReadInputRegisters)
                return new MessageParseResult(new MessageIsWrongException(
                    "Rtu x04 response message is not correct, Function is " + response[1]));

            var data = new int[response.Length - 5];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = response[i + 3];
            }
            if (response[2] != data.Length)
                return new MessageParseResult(new MessageIsWrongException(
                    "Rtu x04 response message is not correct, ByteCount not equals data length."));

            var dataLenght = response.Length - 5;
            if (dataLenght % 2 != 0)
                return new MessageParseResult(new MessageIsWrongException(
                    "Rtu x04 response data message is not even the size."));

            var regsData = new Word[dataLenght / 2];
            for (int i = 0, j = 3; i < regsData.Length; i++, j += 2)
            {
                regsData[i] = DataConverter.ToWord(response[j], response[j + 1]);
            }

            return new MessageParseResult(new X04RtuResponseMessage(addr, regsData));
        }

        /// <summary>
        /// Parses to x04 rtu request.
        /// </summary>
        /// <param name="request">The request.</param>
        public static MessageParseResult TryParseToX04RtuRequest(byte[] request)
        {
            // Mirrors the x03 request parser, differing only in the expected function code and the
            // message type it builds.
            if (request == null)
                return new MessageParseResult(new ArgumentNullException("request"));

            var ints = request.ToInts();

            if (!ProtocolConservator.Rtu.IsValid(ints))
                return new MessageParseResult(new MessageIsWrongException("Rtu x04 request message is not correct."));

            var addr = request[0];

            if (request[1] != (int)Functions.X04ReadInputRegisters)
                return new MessageParseResult(new MessageIsWrongException(
                    "Rtu x04 request message is not correct, Function is " + request[1]));

            // Uses the same fixed eight-byte frame as the x03 read request, with the starting
            // address and quantity in bytes 2 to 5.
            if (request.Length != 8)
                return new MessageParseResult(new MessageIsWrongException(
                    "Rtu x04 request message is not correct, package bytes is " + request.Length));

            var startingAdr = DataConverter.ToWord(request[2], request[3]);
            var quantityOfRegs = DataConverter.ToWord(request[4], request[5]);

            return new MessageParseResult(new X04RtuRequestMessage(addr, startingAdr, quantityOfRegs));
        }

        /// <summary>
        /// Parses to x10 rtu request.
        /// </summary>
        /// <param name="request">The request.</param>
        public static MessageParseResult TryParseToX10RtuRequest(byte[] request)
        {
            // Follows the same opening checks as the other parsers, then reads a header of seven
            // bytes followed by a run of register data.
            if (request == null)
                return new MessageParseResult(new ArgumentNullException("request"));

            var ints = request.ToInts();

            if (!ProtocolConservator.Rtu.IsValid(ints))
                return new MessageParseResult(new MessageIsWrongException("Rtu x10 request message is not correct."));

            var addr = request[0];

            if (request[1] != (int)Functions.X10WriteMultipleRegisters)
                return new MessageParseResult(new MessageIsWrongException(
                    "Rtu x10 request message is not correct, Function is " + request[1]));

            // Nine bytes is a frame with no register data: address, function, two starting-address
            // bytes, two quantity bytes, the byte count and two checksum bytes.
            if (request.Length < 9)
                return new MessageParseResult(new MessageIsWrongException(
                    "Rtu x10 request message is not correct, package bytes is " + request.Length));

            var startingAdr = DataConverter.ToWord(request[2], request[3]);
            var quantityOfRegs = DataConverter.ToWord(request[4], request[5]);
            var byteCount = request[6];

            // Data bytes start at index 7; a 13-byte frame leaves 13 - 9 = 4 of them, at indexes 7
            // to 10.
            var data = new int[request.Length - 9];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = request[i + 7];
            }
            // The declared byte count in byte 6 must match the number of data bytes present; for
            // the 13-byte frame it must be 4.
            if (request[6] != data.Length)
                return new MessageParseResult(new MessageIsWrongException(
                    "Rtu x10 response message is not correct, ByteCount not equals data length."));

            var dataLenght = request.Length - 9;
            if (dataLenght % 2 != 0)
                return new MessageParseResult(new MessageIsWrongException(
                    "Rtu x10 response data message is not even the size."));

            var regsData = new Word[dataLenght / 2];
            // Words are read in pairs starting at index 7, high byte first, so four data bytes
            // give two register values.
            for (int i = 0, j = 7; i < regsData.Length; i++, j += 2)
            {
                regsData[i] = DataConverter.ToWord(request[j], request[j + 1]);
            }
            // The starting address and quantity are passed on exactly as they were read from the
            // frame.
            return new MessageParseResult(new X10RtuRequestMessage(addr, startingAdr, quantityOfRegs, regsData));
        }

        /// <summary>
        /// Parses to x10 rtu response.
        /// </summary>
        /// <param name="response">The response.</param>
        public static MessageParseResult TryParseToX10RtuResponse(byte[] response)
        {
            // Uses the same null, validity and function checks as the x10 request parser, but this
            // frame carries no register data.
            if (response == null)
                return new MessageParseResult(new ArgumentNullException("response"));

            var ints = response.ToInts();

            if (!ProtocolConservator.Rtu.IsValid(ints))
                return new MessageParseResult(new MessageIsWrongException("Rtu x10 response message is not correct."));

            var addr = response[0];

            if (response[1] != (int)Functions.X10WriteMultipleRegisters)
                return new MessageParseResult(new MessageIsWrongException(
                    "Rtu x10 response message is not correct, Function is " + response[1]));

            // At least eight bytes are needed because bytes 2 to 5 are read below; nothing past
            // them is examined.
            if (response.Length < 8)
                return new MessageParseResult(new MessageIsWrongException(
                    "Rtu x10 response message is not correct, package bytes is " + response.Length));

            // The echoed starting address and register count are rebuilt high byte first, from
            // bytes 2-3 and 4-5.
            var startingAdr = DataConverter.ToWord(response[2], response[3]);
            var quantityOfRegs = DataConverter.ToWord(response[4], response[5]);

            return new MessageParseResult(new X10RtuResponseMessage(addr, startingAdr, quantityOfRegs));
        }

        /// <summary>
        /// Parses to x14 rtu response.
        /// </summary>
        /// <param name="response">The response.</param>
        public static MessageParseResult TryParseToX14RtuResponse(byte[] response)
        {
            if (response == null)
                return new MessageParseResult(new ArgumentNullException("response"));

            var ints = response.ToInts();

            if (!ProtocolConservator.Rtu.IsValid(ints))
                return new MessageParseResult(new MessageIsWrongException("Rtu x14 response message is not correct."));

            var addr = response[0];

            if (response[1] != (int)Functions.X14ReadFileRecord)
                return new MessageParseResult(new MessageIsWrongException(
                    "Rtu x14 response message is not correct, Function is " + response[1]));

            // Five bytes is the shortest frame accepted: address, function, the byte at index 2
            // and two checksum bytes. A five-byte frame skips the loop and yields an empty
            // sub-response list.
            if (response.Length < 5)
                return new MessageParseResult(new MessageIsWrongException(
                    "Rtu x14 response message is not correct, package bytes is " + response.Length));

            var responseData = new List<X14RtuSubResponse>();

            // Sub-responses begin after the address, the function and byte 2, which is not read.
            var ind = 3;
            // The loop stops before the last two bytes, so the checksum bytes are never taken as
            // the start of a sub-response.
            while (ind < response.Length - 2)
            {
                int endIndex;
                // GetSubResponse returns null when a sub-response would start or end past the
                // frame. In that case endIndex holds where it would have ended, or 0 if it could
                // not start.
                var sub = GetSubResponse(response, ind, out endIndex);
                if (sub == null)
                    return new MessageParseResult(new MessageIsWrongException(
                        "Rtu x14 response message is not correct, sub-response ends at " + endIndex));
                // The next sub-response starts right after the last byte of this one.
                ind = endIndex + 1;
                responseData.Add(sub);
            }

            // The sub-responses are passed on in the order they appear in the frame.
            return new MessageParseResult(new X14RtuResponseMessage(addr, responseData.ToArray()));
        }

        /// <summary>
        /// Reads one sub-response whose first byte counts the bytes that follow it. For example,
        /// startIndex 3 with a length byte of 5 gives endIndex 8, words from bytes 5-6 and 7-8, and
        /// the caller continues at index 9.
        /// </summary>
        public static X14RtuSubResponse GetSubResponse(byte[] response, int startIndex, out int endIndex)
        {
            // The out parameter is assigned before any early return, because C# requires it to be
            // set on every path.
            endIndex = 0;
            // A start index at or beyond the array end is reported as null rather than causing an
            // exception.
            if (startIndex >= response.Length)
                return null;

            var lenght = (byte)(response[startIndex]);

            endIndex = startIndex + lenght;
            // The same null result is returned when the length byte points past the last byte of
            // the frame.
            if (endIndex >= response.Length)
                return null;

            var data = new List<Word>();

            // Word data starts two bytes in, skipping the length byte and the byte after it, which
            // is not read.
            var responceDataStartIndex = startIndex + 2;
            // With a length byte of 5, i takes the values 5 and 7, and the pair read at 7 ends
            // exactly on endIndex 8.
            for (int i = responceDataStartIndex; i < endIndex; i += 2)
            {
                byte hight = response[i];
                byte low = response[i + 1];
                data.Add(DataConverter.ToWord(hight, low));
            }

            return new X14RtuSubResponse(data.ToArray());
        }
    }
}
