/*
 * Exception for driver INF document failures that carries an InternalErrorCode through
 * SetupException; InfRepository throws it when the expected INF file is absent.
 */
using System;
using System.Runtime.Serialization;
using Interfaces.Core;

namespace Core.Inf
{
    public class InfDocumentException : SetupException
    {
        public InfDocumentException(InternalErrorCode internalErrorCode, string message) : base(internalErrorCode, message)
        {
        }

        public InfDocumentException(InternalErrorCode internalErrorCode, string message, Exception innerException) : base(internalErrorCode, message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor that hands everything to the base.
        /// </summary>
        protected InfDocumentException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
