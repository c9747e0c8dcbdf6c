// Stand-in for a Modbus device reached over Ethernet, not a real device: it lets
// ModbusEthernetTransport run against something on this machine.
namespace ModbusDeviceStub
{
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using Melbeto.Communication.Modbus.DataTypes;
    using Melbeto.Communication.Modbus.Messages;
    using Melbeto.Communication.Modbus.Protocols;

    /// <summary>
    /// Holds 65536 registers in memory and answers requests framed as the transport frames them.
    /// </summary>
    public class ModbusDevice
    {
        private readonly ushort[] registers = new ushort[65536];

        /// <summary>
        /// Listens on 127.0.0.1 at the port given as the first argument.
        /// </summary>
        /// <param name="args">The port.</param>
        public static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            new ModbusDevice().Serve(listener);
        }

        /// <summary>
        /// Serves one connection after another on a started listener.
        /// </summary>
        /// <param name="listener">The started listener.</param>
        public void Serve(TcpListener listener)
        {
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    byte[] frame;
                    while ((frame = ReadFrame(stream)) != null)
                    {
                        var answer = this.Answer(frame);
                        if (answer == null)
                        {
                            continue;
                        }

                        // Six header bytes, bytes 4 and 5 the length, then the RTU frame.
                        var package = new byte[6 + answer.Length];
                        package[4] = (byte)(answer.Length >> 8);
                        package[5] = (byte)answer.Length;
                        answer.CopyTo(package, 6);
                        stream.Write(package, 0, package.Length);
                    }
                }
            }
        }

        private static byte[] ReadFrame(Stream stream)
        {
            try
            {
                var header = new byte[6];
                stream.ReadExactly(header);
                var frame = new byte[header[4] << 8 | header[5]];
                stream.ReadExactly(frame);
                return frame;
            }
            catch (IOException)
            {
                return null;
            }
        }

        private byte[] Answer(byte[] frame)
        {
            if (!ProtocolConservator.Rtu.IsValid(frame.ToInts()))
            {
                return null;
            }

            switch ((Functions)frame[1])
            {
                case Functions.X03ReadHoldingRegisters:
                    var x03 = MessageParser.ParseToX03RtuRequest(frame);
                    return new X03RtuResponseMessage(frame[0], this.Read(x03.StartingAddress, x03.OuantityOfRegisters)).ToBytes();

                case Functions.X04ReadInputRegisters:
                    var x04 = MessageParser.ParseToX04RtuRequest(frame);
                    return new X04RtuResponseMessage(frame[0], this.Read(x04.StartingAddress, x04.OuantityOfRegisters)).ToBytes();

                case Functions.X10WriteMultipleRegisters:
                    var x10 = MessageParser.ParseToX10RtuRequest(frame);
                    x10.RegistersData.Select(word => (ushort)word).ToArray().CopyTo(this.registers, x10.StartingAddress);
                    return new X10RtuResponseMessage(frame[0], x10.StartingAddress, x10.OuantityOfRegisters).ToBytes();

                default:
                    // Illegal function.
                    return ProtocolConservator.Rtu.CreatePackage(new int[] { frame[0], frame[1] | 0x80, 1 }).ToBytesWithCut();
            }
        }

        private Word[] Read(int start, int quantity)
        {
            return this.registers.Skip(start).Take(quantity).Select(value => new Word(value)).ToArray();
        }
    }
}
