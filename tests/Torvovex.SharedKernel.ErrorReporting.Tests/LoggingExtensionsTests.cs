/*
 * Checks that LogTiming writes nothing while its block runs and exactly one message when the
 * returned scope is disposed, using a logger that formats and records each entry. The message is
 * the template filled in with its arguments, followed by ": completed in N ms." Here N is the
 * elapsed time, which must be at least the 30 ms slept.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace Torvovex.SharedKernel.ErrorReporting.Tests;

public class LoggingExtensionsTests
{
    private class RecordingLogger : ILogger<LoggingExtensionsTests>
    {
        public List<string> Messages { get; } = new();

        public IDisposable BeginScope<TState>(TState state) => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception,
            Func<TState, Exception, string> formatter) => Messages.Add(formatter(state, exception));
    }

    [Fact]
    public void TimingIsLoggedWhenTheBlockEnds()
    {
        var logger = new RecordingLogger();

        using (logger.LogTiming("Searching fares from {From}", "LHR"))
        {
            Thread.Sleep(30);
            Assert.Empty(logger.Messages);
        }

        var match = Regex.Match(Assert.Single(logger.Messages), @"^Searching fares from LHR: completed in ([\d.]+) ms\.$");
        Assert.True(match.Success);
        Assert.True(double.Parse(match.Groups[1].Value) >= 30);
    }
}
