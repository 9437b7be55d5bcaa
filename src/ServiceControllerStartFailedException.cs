/*
 * Narrower ServiceControllerException that StartWithProgress throws when a start stops, exceeds
 * its 100 polls, or meets a platform error; catching the base type also catches this one.
 */
using System;
using System.Runtime.Serialization;

namespace PELDEBEX.Library.WindowsService
{
    [Serializable]
    public class ServiceControllerStartFailedException : ServiceControllerException
    {
        public ServiceControllerStartFailedException()
        {
        }

        public ServiceControllerStartFailedException(string message) : base(message)
        {
        }

        public ServiceControllerStartFailedException(string message, Exception inner) : base(message, inner)
        {
        }

        public ServiceControllerStartFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
