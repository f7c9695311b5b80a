/*
 * Supplies one shared task that has already finished and a plain pass-through to Task.Delay.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace PrireRa
{
    public static class TaskUtils
    {
        public static readonly Task CompletedTask = Task.FromResult(true);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Task Delay(int millisecondsDelay)
        {
            return Task.Delay(millisecondsDelay);
        }
    }
}
