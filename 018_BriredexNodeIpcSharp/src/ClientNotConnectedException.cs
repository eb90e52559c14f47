/*
 * Exception for a client that is not connected, offering the usual message and inner-exception
 * constructors plus the protected one that rebuilds an instance from SerializationInfo during
 * deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Briredex.NodeIpcSharp
{
    [Serializable]
    public class ClientNotConnectedException : Exception
    {
        public ClientNotConnectedException()
        {
        }

        public ClientNotConnectedException(string message) : base(message)
        {
        }

        public ClientNotConnectedException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected ClientNotConnectedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
