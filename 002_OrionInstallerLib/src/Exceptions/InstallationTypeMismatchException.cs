/*
 * Defines an exception derived from the library's base exception, with the usual four constructors
 * (none, message, message plus inner exception, serialization), each of which only passes its
 * arguments on to the base.
 */
using System;
using System.Runtime.Serialization;

namespace OrionInstallerLib.Exceptions
{
    public class InstallationTypeMismatchException : OrionInstallerLibException
    {
        public InstallationTypeMismatchException()
        {
        }

        public InstallationTypeMismatchException(string message) : base(message)
        {
        }

        public InstallationTypeMismatchException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected InstallationTypeMismatchException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
