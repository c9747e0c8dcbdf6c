/*
 * Checks the checksum and conversion helpers, and the two framings built on them, against fixed
 * example values. A change to byte order, tetrad handling or where the checksum sits then fails an
 * assertion. The RTU and ASCII packages are each built, validated and split back into data and
 * checksum. Each is then damaged to show that validation fails.
 */
namespace Melbeto.Communication.Modbus.Tests
{
    using System;
    using Melbeto.Communication.Core;
    using Melbeto.Communication.Modbus.Crc;
    using Melbeto.Communication.Modbus.DataTypes;
    using Melbeto.Communication.Modbus.Protocols;
    using Xunit;

    public class ChecksumAndConversionTests
    {
        [Fact]
        public void Crc16GivesTheModbusChecksumWithItsWireBytesInOrder()
        {
            // The expected value is the CRC held so that its high byte is the one sent first; the
            // RTU test below shows 0x84 coming before 0x0A in the package.
            Assert.Equal(0x840A, Crc16.Calculate(Convert.FromHexString("010300000001")));
        }

        [Fact]
        public void LrcIsTheTwosComplementOfTheByteSum()
        {
            // The bytes sum to 0x82, and 0x100 − 0x82 = 0x7E.
            Assert.Equal(0x7E, LrcCrc.Calculate(new[] { 0x11, 0x03, 0x00, 0x6B, 0x00, 0x03 }));
        }

        [Fact]
        public void DataConverterSplitsAndJoinsWordsBytesAndTetrads()
        {
            Word word = DataConverter.ToWord(0x12, 0x34);
            Assert.Equal(0x1234, word.Value);
            var bytes = DataConverter.ToBytes(word);
            Assert.Equal(new byte[] { 0x12, 0x34 }, new[] { bytes.Hight, bytes.Low });
            // 0xA7 splits into high tetrad 10 and low tetrad 7.
            var tetrads = DataConverter.ToTetrads(0xA7);
            Assert.Equal(new[] { 10, 7 }, new[] { tetrads.Hight, tetrads.Low });

            // Each data byte becomes two character codes, high tetrad first, so 0x6B gives '6'
            // then 'B'; the next assertion maps them back.
            var codes = DataConverter.FromDataBytesToTetradCodes(new[] { 0x6B, 0x0F }, DataConverter.ByteToAsciiChar);
            Assert.Equal("6B0F", string.Concat(System.Linq.Enumerable.Select(codes, c => (char)c)));
            Assert.Equal(new[] { 0x6B, 0x0F }, DataConverter.FromTetradCodesToDataBytes(codes, DataConverter.AsciiCharToByte));
            // An odd count of characters leaves the low tetrad of the last byte empty.
            Assert.Equal(new[] { 0x12, 0x30 }, DataConverter.FromTetradCodesToDataBytes(new int[] { '1', '2', '3' }, DataConverter.AsciiCharToByte));

            // 4660 is 0x1234, so ToString shows the decimal value followed by its high and low
            // bytes.
            Assert.Equal("4660 [0x12 ; 0x34]", new Word(4660).ToString());
        }

        [Fact]
        public void RtuFramingAppendsAndChecksTheCrc()
        {
            var rtu = ProtocolConservator.Rtu;
            int[] data = { 1, 3, 0, 0, 0, 1 };
            int[] package = rtu.CreatePackage(data);

            Assert.Equal(new[] { 1, 3, 0, 0, 0, 1, 0x84, 0x0A }, package);
            Assert.True(rtu.IsValid(package));
            Assert.Equal(data, rtu.GetData(package));
            Assert.Equal(0x840A, rtu.GetCrc(package));
            package[5] = 2;
            Assert.False(rtu.IsValid(package));

            // A function code with the high bit set (0x83) marks an error answer whose third value
            // is the error code; without that bit GetErrorCode gives −1.
            Assert.True(rtu.IsErrorPackage(new[] { 1, 0x83, 2 }));
            Assert.Equal(2, rtu.GetErrorCode(new[] { 1, 0x83, 2 }));
            Assert.Equal(-1, rtu.GetErrorCode(new[] { 1, 0x03, 2 }));
        }

        [Fact]
        public void AsciiFramingEncodesHexCharactersBetweenMarkers()
        {
            var ascii = ProtocolConservator.Ascii;
            int[] data = { 0x11, 0x03, 0x00, 0x6B, 0x00, 0x03 };
            int[] package = ascii.CreatePackage(data);

            Assert.Equal(":1103006B00037E\r\n", string.Concat(System.Linq.Enumerable.Select(package, c => (char)c)));
            Assert.True(ascii.IsValid(package));
            Assert.Equal(data, ascii.GetData(package));
            Assert.Equal(0x7E, ascii.GetCrc(package));

            package[14] = 'F';
            Assert.False(ascii.IsValid(package));
            // Dropping the leading ':' must fail validation, and a package with nothing between
            // the markers has no checksum to read, so GetCrc throws.
            Assert.False(ascii.IsValid(ascii.CreatePackage(data)[1..]));
            Assert.Throws<MessageIsWrongException>(() => ascii.GetCrc(new int[] { ':', '\r', '\n' }));
        }
    }
}
