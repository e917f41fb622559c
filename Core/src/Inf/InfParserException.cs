/*
 * Serializable exception for INF parsing failures that pairs an InternalErrorCode with a message
 * and, optionally, the underlying exception, all passed straight to SetupException.
 */
using System;
using System.Runtime.Serialization;
using Interfaces.Core;

namespace Core.Inf
{
    [Serializable]
    public class InfParserException : SetupException
    {
        public InfParserException(InternalErrorCode internalErrorCode, string message) : base(internalErrorCode, message)
        {
        }

        public InfParserException(InternalErrorCode internalErrorCode, string message, Exception innerException) : base(internalErrorCode,message, innerException)
        {
        }

        /// <summary>
        /// Used by serialization to rebuild the exception.
        /// </summary>
        protected InfParserException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
