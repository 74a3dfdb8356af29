/*
 * Exception type for the SocketIO namespace; its three constructors only pass the message and
 * inner exception on to System.Exception.
 */
#pragma warning disable 618

using System;

namespace SocketIO
{
    public class SocketIOException : Exception
    {
        #region Constructors

        public SocketIOException()
            : base()
        {
        }

        public SocketIOException(string message)
            : base(message)
        {
        }

        public SocketIOException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        #endregion
    }
}
