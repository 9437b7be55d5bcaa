/*
 * A do-nothing implementation of IServiceController. Status is fixed at Running, the start, stop
 * and dispose methods return without acting, and the two percent properties only store what
 * callers assign. None of the three events is ever raised here.
 */
using System;
using System.ServiceProcess;
using PELDEBEX.Utils.Common;
namespace PELDEBEX.Library.WindowsService
{
    public partial class EmptyServiceController : IServiceController
    {
        #region IServiceController Members
        public int StartPercent {get;set;}
        public int TotalPercent { get; set; }
        /// <summary>
        /// Hard-coded to Running, so a call to Stop or StopWithProgress never changes what callers
        /// see.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get 
            { 
                return ServiceControllerStatus.Running;
            }
        }
        public void Start()
        {
        }
        /// <summary>
        /// estimateTime is ignored, and no Progress or Complete event follows the call.
        /// </summary>
        public void StartWithProgress(TimeSpan estimateTime)
        {
 
        }
        public void Stop()
        {
        }
        public void StopWithProgress(TimeSpan estimateTime)
        {
        }

        public void Dispose()
        {
        }
        #endregion
        #region IProgress Members

        /// <summary>
        /// The empty-delegate initializers keep each event non-null, so raising it with no
        /// subscribers does not throw.
        /// </summary>
        public event EventHandler<ProgressEventArgs> Progress = delegate { };

        public event EventHandler<EventArgs> Complete = delegate { };

        public event EventHandler<PELDEBEXFailedEventArgs> Error = delegate { };

        #endregion
    }             
}
