namespace Melbeto.Communication.Modbus.Transports
{
    using System;

    /// <summary>
    /// Used as the EventArgs for the PackageRecieved event.
    /// </summary>
    public class PackageRecievedEventArgs : EventArgs
    {
        private readonly int[] req;
        /// <summary>
        /// Stays null until SetResponse is called.
        /// </summary>
        private System.Collections.Generic.IEnumerable<byte> resps;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="request">Recieved package.</param>
        public PackageRecievedEventArgs(int[] request)
        {
            this.req = request;
            this.resps = null;
        }

        /// <summary>
        /// Gets recieved request.
        /// </summary>
        public int[] Request => this.req;

        /// <summary>
        /// Gets generated response.
        /// </summary>
        public System.Collections.Generic.IEnumerable<byte> Response
        {
            // Null means no handler has supplied a response yet.
            get { return this.resps; }
        }

        /// <summary>
        /// Setts response.
        /// </summary>
        /// <param name="response">Generated response.</param>
        public void SetResponse(System.Collections.Generic.IEnumerable<byte> response)
        {
            // Handlers set the response here, and the last call wins.
            this.resps = response;
        }
    }
}
