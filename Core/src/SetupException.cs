/*
 * Exception that carries an InternalErrorCode, so callers can tell setup failures apart by code as
 * well as by message. The parameterless constructor uses Unknown.
 */
using System;
using System.Runtime.Serialization;
using Interfaces.Core;

namespace Core
{
    [Serializable]
    public class SetupException : Exception
    {
        /// <summary>
        /// Has a public setter, so the code can be changed after construction.
        /// </summary>
        public InternalErrorCode InternalErrorCode { get; set; }

        public SetupException()
        {
            InternalErrorCode = InternalErrorCode.Unknown;
        }

        public SetupException(InternalErrorCode internalErrorCode, string message) : base(message)
        {
            InternalErrorCode = internalErrorCode;
        }

        public SetupException(InternalErrorCode internalErrorCode, string message, Exception innerException) :
            base(message, innerException)
        {
            InternalErrorCode = internalErrorCode;
        }

        protected SetupException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
