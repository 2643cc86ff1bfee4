/*
 * Takes a Stopwatch timestamp at construction and reports the time elapsed since then.
 */
using System;
using System.Diagnostics;

namespace Torvovex.SharedKernel.ErrorReporting.Features;

public class HttpRequestExecutionTimeFeature : IHttpRequestExecutionTimeFeature
{
    private readonly long _startTimestampTicks = Stopwatch.GetTimestamp();

    public TimeSpan GetElapsed()
    {
        // Ticks divided by Frequency give seconds; for example, 2500 ticks at 1,000,000 per second
        // is 2.5 ms, which rounds up to 3 ms.
        var timeInMilliseconds = (decimal)(Stopwatch.GetTimestamp() - _startTimestampTicks) / Stopwatch.Frequency *
                                 1000;
        
        return TimeSpan.FromMilliseconds((long)Math.Ceiling(timeInMilliseconds));
    }
}
