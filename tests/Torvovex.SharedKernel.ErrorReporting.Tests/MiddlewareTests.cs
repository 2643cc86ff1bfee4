/*
 * Tests the two middlewares on a bare pipeline started by TestHosts. UseTorvovexErrorReporting
 * raises a Sev2 alert for an exception that escapes the rest of the pipeline and lets the
 * exception carry on, unless a type filter or a predicate excludes it.
 * UseTorvovexPerformanceProblemReporting raises a Sev3 alert when a request takes longer than its
 * threshold, unless a performance filter excludes it. Tests that expect no alert use
 * AssertNoAlertAsync, which raises a marker and checks that the marker arrives first.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.TestHost;

namespace Torvovex.SharedKernel.ErrorReporting.Tests;

public class MiddlewareTests
{
    [Fact]
    public async Task EscapingExceptionRaisesSev2AlertAndIsRethrown()
    {
        var (host, sink) = await TestHosts.StartAsync(s => s.AddErrorReporting(_ => { }),
            app => app.UseTorvovexErrorReporting().Run(_ => throw new InvalidOperationException("Payment gateway down")));
        using var _ = host;

        // The test client receives the unhandled exception, which shows that the middleware
        // rethrows it after raising the alert.
        await Assert.ThrowsAsync<InvalidOperationException>(() => host.GetTestClient().GetAsync("/pay"));

        var alert = await sink.NextAsync();
        Assert.Equal(AlertSeverity.Sev2, alert.Severity);
        Assert.Equal("Payment gateway down", alert.Exception.Message);
    }

    [Fact]
    public async Task FilteredExceptionsRaiseNoAlert()
    {
        var (host, sink) = await TestHosts.StartAsync(
            s => s.AddErrorReporting(o =>
            {
                // The type filter catches ArgumentException, and the predicate returns false for
                // /health. Each of the two requests is excluded by exactly one of these filters,
                // and the predicate is expected to suppress an alert when it returns false.
                o.ExceptionTypeFilters.Add(typeof(ArgumentException));
                o.ExceptionFilters.Add((_, context) => context.Request.Path != "/health");
            }),
            app => app.UseTorvovexErrorReporting().Run(context => throw (context.Request.Path == "/health"
                ? new InvalidOperationException("Health check failed")
                : new ArgumentException("Bad booking id"))));
        using var _ = host;
        var client = host.GetTestClient();

        await Assert.ThrowsAsync<ArgumentException>(() => client.GetAsync("/bookings/x"));
        await Assert.ThrowsAsync<InvalidOperationException>(() => client.GetAsync("/health"));

        await sink.AssertNoAlertAsync(host);
    }

    [Fact]
    public async Task SlowRequestRaisesSev3Alert()
    {
        var (host, sink) = await TestHosts.StartAsync(_ => { },
            app => app.UseTorvovexPerformanceProblemReporting(o => o.RequestTresholdInMilliseconds = 50)
                .Run(_ => Task.Delay(200)));
        using var _ = host;

        await host.GetTestClient().GetAsync("/search");

        var alert = await sink.NextAsync();
        Assert.Equal(AlertSeverity.Sev3, alert.Severity);
        Assert.Equal("Request took longer than 50 ms", alert.Description);
        // The threshold is recorded as a long, so the expected value is 50L; an int 50 would not
        // be equal to it, because the boxed types differ.
        Assert.Equal(50L, alert.Context["MaximumResponseTimeInMilliseconds"]);
    }

    [Fact]
    public async Task FastOrFilteredRequestRaisesNoAlert()
    {
        var (host, sink) = await TestHosts.StartAsync(_ => { },
            app => app.UseTorvovexPerformanceProblemReporting(o =>
                {
                    o.RequestTresholdInMilliseconds = 100;
                    o.PerformanceFilters.Add((_, context) => context.Request.Path != "/export");
                })
                .Run(context => context.Request.Path == "/export" ? Task.Delay(200) : Task.CompletedTask));
        using var _ = host;
        var client = host.GetTestClient();

        await client.GetAsync("/search");
        await client.GetAsync("/export");

        await sink.AssertNoAlertAsync(host);
    }
}
