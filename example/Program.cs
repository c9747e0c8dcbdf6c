namespace Melbeto.Communication.Modbus.Example
{
    using System;
    using System.Linq;
    using DataTypes;
    using Messages;
    using Socet;
    using Transports;

    /// <summary>
    /// Writes holding registers of a device and reads them back:
    /// HOST PORT START V1 V2 ...
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs the example.
        /// </summary>
        /// <param name="args">Host, port, first register and the values to write.</param>
        public static void Main(string[] args)
        {
            var transport = new ModbusEthernetTransport(new SocketWrapper(args[0], int.Parse(args[1])));
            var start = new Word(int.Parse(args[2]));
            var values = args.Skip(3).Select(value => new Word(int.Parse(value))).ToArray();
            var quantity = new Word(values.Length);

            transport.Connect();
            var write = new X10RtuRequestMessage(1, start, quantity, values);
            MessageParser.ParseToX10RtuResponse(transport.Send(write.ToBytes()));

            var read = new X03RtuRequestMessage(1, start, quantity);
            var response = MessageParser.ParseToX03RtuResponse(transport.Send(read.ToBytes()));
            for (int i = 0; i < response.RegistersData.Length; i++)
            {
                var register = new Register(start, i, response.RegistersData[i]);
                Console.WriteLine("{0}: {1}", register.Address.Value, register.Value);
            }

            transport.Disconnect();
        }
    }
}
