/*
 * SetupException subtype raised by the system API wrappers. It has no parameterless constructor,
 * so every instance is built with an explicit InternalErrorCode.
 */
using System;
using System.Runtime.Serialization;
using Interfaces.Core;

namespace Core.SystemApi
{
    [Serializable]
    public class SystemApiException : SetupException
    {
        public SystemApiException(InternalErrorCode internalErrorCode, string message) : base(internalErrorCode, message)
        {
        }

        public SystemApiException(InternalErrorCode internalErrorCode, string message, Exception innerException) : base(internalErrorCode, message, innerException)
        {
        }

        protected SystemApiException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
