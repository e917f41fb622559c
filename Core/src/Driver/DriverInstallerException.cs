/*
 * Defines the exception DriverInstaller throws when a native driver install fails, carrying an
 * InternalErrorCode through SetupException.
 */
namespace Core.Driver
{
    using System;
    using System.Runtime.Serialization;

    using Interfaces.Core;

    /// <summary>
    /// Thrown when native driver installation returns an error other than SUCCESS or
    /// NO_MORE_ITEMS.
    /// </summary>
    [Serializable]
    public class DriverInstallerException : SetupException
    {
        public DriverInstallerException(InternalErrorCode internalErrorCode, string message)
            : base(internalErrorCode, message)
        {
        }

        public DriverInstallerException(InternalErrorCode internalErrorCode, string message, Exception innerException)
            : base(internalErrorCode, message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor that a [Serializable] exception type needs in order to be
        /// rebuilt from SerializationInfo.
        /// </summary>
        protected DriverInstallerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
