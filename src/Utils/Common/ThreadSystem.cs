/*
 * Implements IThread by blocking the current thread through Thread.Sleep.
 */
namespace PELDEBEX.Utils.Common
{
    public class ThreadSystem : IThread
    {
        public void Sleep(int millisecondsTimeout)
        {
            System.Threading.Thread.Sleep(millisecondsTimeout);
        }
    }
}
