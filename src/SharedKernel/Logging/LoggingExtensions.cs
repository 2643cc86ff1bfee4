/*
 * Times a block of code with a disposable session. LogTiming captures the start time, and Dispose
 * logs the message with the elapsed milliseconds appended.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.Extensions.Logging;

public static class LoggingExtensions
{
    /// <summary>
    /// Helper to log the elapsed time of a section of code.
    /// </summary>
    /// <param name="message"> Remember to follow structured logging conventions for the message.</param>
    public static TimingLogSession<T> LogTiming<T>(this ILogger<T> logger, string message, params object[] args)
    {
        return new TimingLogSession<T>(logger, message, args);
    }
}

public sealed class TimingLogSession<T> : IDisposable
{
    private readonly long _startTime;
    private readonly ILogger<T> _logger;
    private readonly string _message;
    private readonly List<object> _logParams;

    public TimingLogSession(ILogger<T> logger, string message, params object[] loggingArgs)
    {
        _logger = logger;
        _message = message;
        _logParams = loggingArgs.ToList();
        // Timing starts at construction, so create the session right before the code being
        // measured, usually in a using statement.
        _startTime = Stopwatch.GetTimestamp();
    }

    public void Dispose()
    {
        var endTime = Stopwatch.GetTimestamp();
        var elapsedTicks = endTime - _startTime;
        // Converts Stopwatch ticks to milliseconds. For example, 5,000,000 ticks at a frequency of
        // 10,000,000 gives 500 ms.
        var elapsedMs = (double)elapsedTicks / Stopwatch.Frequency * 1000;

        // The elapsed time goes last so it fills the {Elapsed} placeholder after the caller's own
        // arguments.
        _logParams.Add(elapsedMs);

        _logger.LogInformation(_message + ": completed in {Elapsed} ms.", _logParams.ToArray());
    }
}
