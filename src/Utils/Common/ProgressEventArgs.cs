/*
 * Event data with a progress message and an integer percent, both set once when constructed.
 */
namespace PELDEBEX.Utils.Common
{
    using System;

    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(string message, int percent)
        {
            this.Message = message;
            this.Percent = percent;
        }

        public string Message { get; }

        public int Percent { get; }
    }
}
