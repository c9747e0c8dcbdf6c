using System;

namespace Melbeto.Communication.Modbus.Messages
{
    /// <summary>
    /// Message parsing result.
    /// </summary>
    public sealed class MessageParseResult
    {
        /// <summary>
        /// Either an exception or a message is expected, but the two-argument constructor does not
        /// enforce this. IsParseSuccess and IsException are therefore checked independently.
        /// </summary>
        readonly Exception ex;
        readonly IRtuMessage mes;

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageParseResult"/> class.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="message">The message.</param>
        public MessageParseResult(Exception exception, IRtuMessage message)
        {
            ex = exception;
            mes = message;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageParseResult"/> class.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public MessageParseResult(Exception exception)
            : this(exception, null)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageParseResult"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public MessageParseResult(IRtuMessage message)
            : this(null, message)
        {

        }

        /// <summary>
        /// Gets the parsed message.
        /// </summary>
        public IRtuMessage Message { get { return mes; } }

        /// <summary>
        /// Gets existing exseption.
        /// </summary>
        public Exception Exception { get { return ex; } }

        /// <summary>
        /// Gets a value indicating whether this parsing is success.
        /// </summary>
        public bool IsParseSuccess { get { return mes != null; } }

        /// <summary>
        /// Gets a value indicating whether this instance has exception.
        /// </summary>
        public bool IsException { get { return ex != null; } }
    }
}
