/*
 * Defines the common base exception, derived from System.Exception, that the library's other
 * exceptions shown here inherit, so one catch clause handles them all.
 */
using System;
using System.Runtime.Serialization;

namespace OrionInstallerLib.Exceptions
{
    public class OrionInstallerLibException : Exception
    {
        public OrionInstallerLibException()
        {
        }

        public OrionInstallerLibException(string message) : base(message)
        {
        }

        public OrionInstallerLibException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected OrionInstallerLibException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
