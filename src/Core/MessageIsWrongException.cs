namespace Melbeto.Communication.Core
{
    using System;

    /// <summary>
    /// Thrown or reported when a package or message does not have the expected form.
    /// </summary>
    public class MessageIsWrongException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageIsWrongException"/> class.
        /// </summary>
        /// <param name="message">What is wrong with the message.</param>
        public MessageIsWrongException(string message)
            : base(message)
        {
        }
    }
}
