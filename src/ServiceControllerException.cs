/*
 * Exception raised by ServiceController for failed start, stop and status calls, with the usual
 * four constructors, including the serialization constructor that the Serializable attribute
 * needs.
 */
namespace PELDEBEX.Library.WindowsService
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class ServiceControllerException : System.ApplicationException
    {
        public ServiceControllerException()
        {
        }

        public ServiceControllerException(string message) : base(message)
        {
        }

        public ServiceControllerException(string message, Exception inner) : base(message, inner)
        {
        }

        public ServiceControllerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
