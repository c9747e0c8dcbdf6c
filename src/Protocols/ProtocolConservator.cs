using Melbeto.Communication.Modbus.DataTypes;

namespace Melbeto.Communication.Modbus.Protocols
{
    /// <summary>
    /// Provides protocol instances.
    /// </summary>
    public static class ProtocolConservator
    {
        /// <summary>
        /// Gets the instance of the RTU protocol.
        /// </summary>
        public static readonly ModbusRtuProtocol Rtu = new ModbusRtuProtocol();

        /// <summary>
        /// Gets the instance of the ASCII protocol.
        /// </summary>
        public static readonly ModbusAsciiProtocol Ascii = new ModbusAsciiProtocol();
    }
}
