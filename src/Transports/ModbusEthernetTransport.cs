namespace Melbeto.Communication.Modbus.Transports
{
    using System;
    using Core;
    using Socet;

    /// <summary>
    /// Modbus Ethernet transport implementation
    /// </summary>
    public class ModbusEthernetTransport : ITransport
    {
        /// <summary>
        /// The connection to the device, given to the constructor.
        /// </summary>
        private readonly SocketWrapper socket;
        /// <summary>
        /// The buffer is overwritten by each ReadArray call.
        /// </summary>
        private byte[] _receiveBuffer = new byte[512];

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ModbusEthernetTransport"/> class with providing
        /// <see cref="SocketWrapper"/> instance.
        /// </summary>
        /// <param name="ethernetSocket">Opened connection.</param>
        public ModbusEthernetTransport(SocketWrapper ethernetSocket)
        {
            if (ethernetSocket == null)
            {
                throw new ArgumentNullException("ethernetSocket");
            }

            this.socket = ethernetSocket;
        }

        #region ITransport Members

        /// <summary>
        /// Gets or sets receive timeout in milliseconds.
        /// </summary>
        public int ReceiveTimeout
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Gets or sets send timeout in milliseconds.
        /// </summary>
        public int SendTimeout
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Opens ModbusEthernetTransport.
        /// </summary>
        /// <returns>True if success.</returns>
        public bool Connect()
        {
            // Always returns true; a failure to open surfaces as an exception from Open.
            this.socket.Open();
            return true;
        }

        /// <summary>
        /// Sends data to the transport.
        /// </summary>
        /// <param name="data">Data to send.</param>
        /// <returns>Response data.</returns>
        public byte[] Send(byte[] data)
        {
            // Six header bytes are placed in front of the data; only bytes 4 and 5, the data
            // length high byte then low byte, are set, and bytes 0 to 3 stay zero.
            var array = new byte[data.Length + 6];
            // For 300 data bytes, byte 4 is 1 and byte 5 is 44.
            array[4] = (byte)(data.Length >> 8);
            array[5] |= (byte)(data.Length & 255);
            System.Array.Copy(data, 0, array, 6, data.Length);
            // An answer to a retry of an earlier request may still be waiting; it is dropped so it
            // is not taken for the answer to this one.
            this.socket.ReadArray(this.socket.BytesToRead);
            // After the first failure there are up to four more tries and then a final one, six
            // sends in all, each retry preceded by a one second pause; the last exception reaches
            // the caller.
            try
            {
                this.socket.WriteArray(array);
                return this.Receive();
            }
            catch
            {
                int num = 0;
                while (num < 4)
                {
                    try
                    {
                        System.Threading.Thread.Sleep(1000);
                        this.socket.WriteArray(array);
                        return this.Receive();
                    }
                    catch
                    {
                        num++;
                    }
                }
                System.Threading.Thread.Sleep(1000);
                this.socket.WriteArray(array);
                return this.Receive();
            }
        }

        /// <summary>
        /// Recieves data from the transport.
        /// </summary>
        /// <returns>Received data.</returns>
        public byte[] Receive()
        {
            byte[] array;
            try
            {
                // ReadArray waits until the whole six byte header, and then the whole payload, has
                // arrived, however late and in however many segments the device answers.
                this._receiveBuffer = this.socket.ReadArray(6);
                if (this._receiveBuffer.Length < 6)
                {
                    // Anything shorter than the six byte header is rejected.
                    throw new Exception(string.Format("Length is {0}", this._receiveBuffer.Length));
                }
                // The payload size is read from bytes 4 (high) and 5 (low), as Send writes it.
                array = this.socket.ReadArray(this._receiveBuffer[4] << 8 | this._receiveBuffer[5]);
            }
            finally
            {
                // The header buffer is zeroed on both success and failure.
                for (int i = 0; i < this._receiveBuffer.Length; i++)
                {
                    this._receiveBuffer[i] = 0;
                }
            }
            return array;
        }

        /// <summary>
        /// Closes ModbusEthernetTransport.
        /// </summary>
        public void Disconnect()
        {
            this.socket.Close();
        }

        /// <summary>
        /// Not supported by this transport.
        /// </summary>
        public void Flush()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets a value indicating whether transport is opened.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return this.socket.IsOpen;
            }
        }

        #endregion
    }
}
