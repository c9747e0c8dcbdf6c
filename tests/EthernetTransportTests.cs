/*
 * Runs ModbusEthernetTransport over loopback TCP against a device on another thread: the in-memory
 * ModbusDevice in the first test, and a scripted socket in the other two. The scripted sockets
 * send a six-byte header with the answer length in its last byte, then the RTU frame. This lets
 * the tests control timing. One test splits an answer across two sends, and another answers later
 * than SocketWrapper's one-second read timeout.
 */
namespace Melbeto.Communication.Modbus.Tests
{
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;
    using Melbeto.Communication.Modbus.DataTypes;
    using Melbeto.Communication.Modbus.Messages;
    using Melbeto.Communication.Modbus.Transports;
    using Melbeto.Communication.Socet;
    using ModbusDeviceStub;
    using Xunit;

    public class EthernetTransportTests
    {
        [Fact]
        public void WrittenRegistersAreReadBackFromTheDevice()
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint
            // below.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Serve loops for ever, so the thread is a background one and does not keep the test
            // process alive.
            new Thread(() => new ModbusDevice().Serve(listener)) { IsBackground = true }.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var transport = new ModbusEthernetTransport(new SocketWrapper(IPAddress.Loopback.ToString(), port));
            Word[] values = { new Word(4660), new Word(7) };

            Assert.True(transport.Connect());
            var written = MessageParser.ParseToX10RtuResponse(
                transport.Send(new X10RtuRequestMessage(1, new Word(100), new Word(2), values).ToBytes()));
            var read = MessageParser.ParseToX03RtuResponse(
                transport.Send(new X03RtuRequestMessage(1, new Word(99), new Word(3)).ToBytes()));
            transport.Disconnect();

            Assert.Equal(2, (int)written.OuantityOfRegisters);
            Assert.Equal(new[] { new Word(0), values[0], values[1] }, read.RegistersData);
            Assert.False(transport.IsConnected);
        }

        [Fact]
        public void AnAnswerThatComesInTwoPartsIsReadWhole()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var answer = new X03RtuResponseMessage(1, new[] { new Word(7) }).ToBytes();
            new Thread(() =>
            {
                var device = listener.AcceptSocket();
                device.Receive(new byte[64]);
                // Only byte 5 holds the length because the answer is shorter than 256 bytes. The
                // pause before the frame makes the transport wait for the rest rather than return
                // a short answer.
                device.Send(new byte[] { 0, 0, 0, 0, 0, (byte)answer.Length });
                Thread.Sleep(200);
                device.Send(answer);
            }) { IsBackground = true }.Start();
            var transport = new ModbusEthernetTransport(
                new SocketWrapper(IPAddress.Loopback.ToString(), ((IPEndPoint)listener.LocalEndpoint).Port));

            transport.Connect();
            var received = transport.Send(new X03RtuRequestMessage(1, new Word(0), new Word(1)).ToBytes());
            transport.Disconnect();

            // The expected result is the RTU frame alone, without the six header bytes.
            Assert.Equal(answer, received);
        }

        [Fact]
        public void AnAnswerThatComesAfterTheRetryIsNotTakenForTheNextRequest()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var late = new X03RtuResponseMessage(1, new[] { new Word(1) }).ToBytes();
            var next = new X03RtuResponseMessage(1, new[] { new Word(2) }).ToBytes();
            Task.Run(() =>
            {
                var device = listener.AcceptSocket();
                var header = new byte[] { 0, 0, 0, 0, 0, (byte)late.Length };
                device.Receive(new byte[64]);
                // 1500 ms exceeds the 1000 ms read timeout, so the first attempt times out and the
                // request is sent again; the device then answers both the original and the
                // repeated request with the same late frame.
                Thread.Sleep(1500);
                device.Send(header);
                device.Send(late);
                device.Receive(new byte[64]);
                device.Send(header);
                device.Send(late);
                device.Receive(new byte[64]);
                device.Send(header);
                device.Send(next);
            });
            var transport = new ModbusEthernetTransport(
                new SocketWrapper(IPAddress.Loopback.ToString(), ((IPEndPoint)listener.LocalEndpoint).Port));

            transport.Connect();
            var first = transport.Send(new X03RtuRequestMessage(1, new Word(0), new Word(1)).ToBytes());
            // Gives the device time to send its second copy of the late answer before the next
            // request goes out.
            Thread.Sleep(200);
            var second = transport.Send(new X03RtuRequestMessage(1, new Word(1), new Word(1)).ToBytes());
            transport.Disconnect();

            Assert.Equal(late, first);
            // The second request must get its own answer, not the leftover copy of late.
            Assert.Equal(next, second);
        }
    }
}
