/*
 * Requests a flight mode by converting it to the autopilot's mode type for the airframe, sending
 * it, and then polling Mode every 30 ms. Polling stops when Mode matches, when the timeout
 * elapses, or when a newer call starts. The result is true only if this call is still the latest
 * and Mode equals the request.
 */
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace PrireRa.Copters
{
    public partial class EHCopter
    {
        private async Task<bool> InternalSetModeAsync(FlightMode mode, int millisecondsTimeout = 1500)
        {
            // This is dynamic because the three airframe branches produce different mode types.
            dynamic aCmode;
            if (ApType == ApType.FIXED_WING)
            {
                if (!ConvertFlightModeToFixedWingMode(mode, out Ac2modesForFixedWing acmodeFw))
                {
                    return false;
                }

                aCmode = acmodeFw;
            }
            else if (ApType == ApType.ROTARY_WING)
            {
                if (!ConvertFlightModeToHelicopterMode(mode, out Ac2modesForHelicopter acmodeHc))
                {
                    return false;
                }

                aCmode = acmodeHc;
            }
            else if (ApType == ApType.QUADROTOR)
            {
                aCmode = mode.ToAC2Mode();
            }
            else
            {
                return false;
            }

            // Each call takes a ticket from the shared counter. A later call increments it, which
            // makes this loop stop and report false.
            var k = ++_setModeCount;

            Stopwatch sw = null;
            // Timeout.Infinite means polling has no time limit, so the stopwatch is created only
            // otherwise. That is why sw is null exactly when the wait is unbounded.
            bool inifinity = millisecondsTimeout == Timeout.Infinite;
            if (!inifinity) { sw = Stopwatch.StartNew(); }
            int i = 1;
            bool isNaN = false;

            await _internalCopter.SetModeAsync(aCmode).ConfigureAwait(false);

            while ((inifinity || sw.ElapsedMilliseconds < millisecondsTimeout) && Mode != mode)
            {
                if (k != _setModeCount) { isNaN = true; break; }
                // The request is resent on every eighth iteration, about every 240 ms plus send
                // time, in case it was lost.
                if (i % 8 == 0) { await _internalCopter.SetModeAsync(aCmode).ConfigureAwait(false); }
                await Task.Delay(30).ConfigureAwait(false);
                i++;
            }

            if (sw != null && sw.IsRunning) sw.Stop();

            // Mode is checked again because the loop may exit on timeout just as the mode arrives.
            return !isNaN && Mode == mode;
        }
    }
}
