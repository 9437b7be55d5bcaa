/*
 * Exception types for service control: a base exception derived from ApplicationException and a
 * subtype for start failures. Both classes are marked Serializable and offer the four usual
 * exception constructors, so instances can cross serialization boundaries.
 */
using System;
using PELDEBEX.Library.WindowsService;

namespace PELDEBEX.Library.WindowsService
{
    [Serializable]
    public class ServiceControllerExcepton : ApplicationException
    {
        #region Construct functions

        public ServiceControllerExcepton()
        {
        }

        public ServiceControllerExcepton(string message)
            : base(message)
        {

        }
        /// <summary>
        /// Keeps the underlying cause in InnerException.
        /// </summary>
        public ServiceControllerExcepton(string message, Exception inner)
            : base(message, inner)
        {
        }
        /// <summary>
        /// Deserialization constructor, needed together with the Serializable attribute; the base
        /// class restores the message and inner exception from info.
        /// </summary>
        public ServiceControllerExcepton
            (System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
    /// <summary>
    /// Because it derives from the base type, a catch for ServiceControllerExcepton also catches
    /// start failures.
    /// </summary>
    [Serializable]
    public class ServiceControllerStartFailedExcepton : ServiceControllerExcepton
    {
        #region Construct functions
        public ServiceControllerStartFailedExcepton()
        {
        }

        public ServiceControllerStartFailedExcepton(string message)
            : base(message)
        {

        }
        public ServiceControllerStartFailedExcepton(string message, Exception inner)
            : base(message, inner)
        {
        }
        public ServiceControllerStartFailedExcepton
            (System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
