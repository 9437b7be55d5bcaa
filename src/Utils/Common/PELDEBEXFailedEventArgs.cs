/*
 * Event data carrying only a failure message, set once at construction.
 */
namespace PELDEBEX.Utils.Common
{
    using System;

    public class PELDEBEXFailedEventArgs : EventArgs
    {
        public PELDEBEXFailedEventArgs(string message)
        {
            this.Message = message;
        }

        public string Message { get; }
    }
}
