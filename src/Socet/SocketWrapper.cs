namespace Melbeto.Communication.Socet
{
    using System.Net.Sockets;

    /// <summary>
    /// Wraps a TCP connection to a device.
    /// </summary>
    public class SocketWrapper
    {
        /// <summary>
        /// Time in milliseconds that ReadArray waits for the device before it throws, so that the
        /// transport tries again instead of waiting for ever.
        /// </summary>
        private const int ReadTimeout = 1000;

        private readonly string host;
        private readonly int port;
        private Socket socket;

        /// <summary>
        /// Initializes a new instance of the <see cref="SocketWrapper"/> class.
        /// </summary>
        /// <param name="host">Host name or address of the device.</param>
        /// <param name="port">TCP port of the device.</param>
        public SocketWrapper(string host, int port)
        {
            this.host = host;
            this.port = port;
        }

        /// <summary>
        /// Gets a value indicating whether the connection is open.
        /// </summary>
        public bool IsOpen => this.socket != null && this.socket.Connected;

        /// <summary>
        /// Gets the count of bytes that have arrived and are not read yet.
        /// </summary>
        public int BytesToRead => this.socket.Available;

        /// <summary>
        /// Connects to the device.
        /// </summary>
        public void Open()
        {
            this.socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { ReceiveTimeout = ReadTimeout };
            this.socket.Connect(this.host, this.port);
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        public void Close()
        {
            this.socket?.Close();
            this.socket = null;
        }

        /// <summary>
        /// Writes all bytes to the connection.
        /// </summary>
        /// <param name="data">Bytes to write.</param>
        public void WriteArray(byte[] data)
        {
            this.socket.Send(data);
        }

        /// <summary>
        /// Reads the given count of bytes, waiting until all of them arrive.
        /// </summary>
        /// <param name="count">Count of bytes to read.</param>
        /// <returns>The bytes read.</returns>
        public byte[] ReadArray(int count)
        {
            var data = new byte[count];
            var read = 0;
            while (read < count)
            {
                var n = this.socket.Receive(data, read, count - read, SocketFlags.None);
                if (n == 0)
                {
                    throw new SocketException((int)SocketError.ConnectionReset);
                }

                read += n;
            }

            return data;
        }
    }
}
