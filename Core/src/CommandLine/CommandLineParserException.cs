using System;
using System.Runtime.Serialization;
using Interfaces.Core;

namespace Core.CommandLine
{
    /// <summary>
    /// Raised for an argument that is no option, for missing or invalid option parameters and for
    /// a configuration that breaks a validation rule.
    /// </summary>
    [Serializable]
    public class CommandLineParserException : SetupException
    {
        public CommandLineParserException(InternalErrorCode internalErrorCode, string message) : base(internalErrorCode, message)
        {
        }

        public CommandLineParserException(InternalErrorCode internalErrorCode, string message, Exception innerException) : base(internalErrorCode, message, innerException)
        {
        }

        protected CommandLineParserException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
