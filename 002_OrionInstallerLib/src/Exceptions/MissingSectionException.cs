/*
 * Defines another exception derived from the library's base exception; its four standard
 * constructors add no state and only forward their arguments to the base constructors.
 */
using System;
using System.Runtime.Serialization;

namespace OrionInstallerLib.Exceptions
{
    public class MissingSectionException : OrionInstallerLibException
    {
        public MissingSectionException()
        {
        }

        public MissingSectionException(string message) : base(message)
        {
        }

        public MissingSectionException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected MissingSectionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
