/*
 * Defines a more specific OfficeException for an unsupported format, so callers can catch it on
 * its own or together with other OfficeException failures; its constructors pass their arguments
 * to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace NordeLor
{
    [Serializable]
    public class OfficeUnsupportedFormatException : OfficeException
    {
        public OfficeUnsupportedFormatException()
        {
        }

        public OfficeUnsupportedFormatException(String message)
            : base(message)
        {
        }

        public OfficeUnsupportedFormatException(String message, Exception inner)
            : base(message, inner)
        {
        }

        protected OfficeUnsupportedFormatException(SerializationInfo info, StreamingContext context)
        {
        }
    }
}
