/*
 * Defines the exception DriverInjector throws when mounting an image, opening a DISM session or
 * adding drivers fails, with the InternalErrorCode kept by SetupException.
 */
namespace Core.DriverInjection
{
    using System;
    using System.Runtime.Serialization;
    using Interfaces.Core;

    [Serializable]
    public class DriverInjectorException : SetupException
    {
        public DriverInjectorException(InternalErrorCode internalErrorCode, string message) : base(internalErrorCode, message)
        {
        }

        public DriverInjectorException(InternalErrorCode internalErrorCode, string message, Exception innerException) : base(internalErrorCode, message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception when it is deserialized.
        /// </summary>
        protected DriverInjectorException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
