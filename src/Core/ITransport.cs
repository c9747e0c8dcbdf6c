namespace Melbeto.Communication.Core
{
    /// <summary>
    /// A link to a device that sends packages and receives the answers.
    /// </summary>
    public interface ITransport
    {
        /// <summary>
        /// Gets or sets receive timeout in milliseconds.
        /// </summary>
        int ReceiveTimeout { get; set; }

        /// <summary>
        /// Gets or sets send timeout in milliseconds.
        /// </summary>
        int SendTimeout { get; set; }

        /// <summary>
        /// Opens the transport.
        /// </summary>
        /// <returns>True if success.</returns>
        bool Connect();

        /// <summary>
        /// Sends data to the transport.
        /// </summary>
        /// <param name="data">Data to send.</param>
        /// <returns>Response data.</returns>
        byte[] Send(byte[] data);

        /// <summary>
        /// Recieves data from the transport.
        /// </summary>
        /// <returns>Received data.</returns>
        byte[] Receive();

        /// <summary>
        /// Closes the transport.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Drops data waiting in the transport.
        /// </summary>
        void Flush();

        /// <summary>
        /// Gets a value indicating whether transport is opened.
        /// </summary>
        bool IsConnected { get; }
    }
}
