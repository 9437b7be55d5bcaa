/*
 * Declares a millisecond sleep; ThreadSystem really sleeps, FakeThread only records.
 */
namespace PELDEBEX.Utils.Common
{
    public interface IThread
    {
        void Sleep(int millisecondsTimeout);
    }
}
