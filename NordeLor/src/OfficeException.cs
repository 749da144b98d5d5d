/*
 * Defines the base exception for office-related failures, with the usual constructors passing
 * message and inner exception on to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace NordeLor
{
    [Serializable]
    public class OfficeException : Exception
    {
        public OfficeException()
        {
        }

        public OfficeException(String message)
            : base(message)
        {
        }

        public OfficeException(String message, Exception inner)
            : base(message, inner)
        {
        }

        protected OfficeException(SerializationInfo info, StreamingContext context)
        {
        }
    }
}
