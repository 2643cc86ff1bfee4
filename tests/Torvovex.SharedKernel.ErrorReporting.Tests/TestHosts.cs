using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Torvovex.SharedKernel.ErrorReporting.AlertSink;

namespace Torvovex.SharedKernel.ErrorReporting.Tests;

/// <summary>
/// A sink that keeps the alerts that reach it, added to the registered AlertPublisherOptions.Sinks.
/// </summary>
public class RecordingSink : IAlertSink
{
    /// <summary>
    /// Unbounded, so SendAsync never waits for a reader.
    /// </summary>
    private readonly Channel<Alert> _alerts = Channel.CreateUnbounded<Alert>();

    public Task SendAsync(SinkableAlert sinkableAlert, CancellationToken cancellationToken = default) =>
        _alerts.Writer.WriteAsync(sinkableAlert.Alert, cancellationToken).AsTask();

    public async Task<Alert> NextAsync()
    {
        // A missing alert fails the test after 10 seconds instead of hanging it.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        return await _alerts.Reader.ReadAsync(timeout.Token);
    }

    /// <summary>
    /// Raises a marker alert and checks that it is the next to arrive: no alert was raised before it.
    /// </summary>
    public async Task AssertNoAlertAsync(IHost host)
    {
        host.Services.GetRequiredService<IAlertPublisherService>().RaiseSev3Alert("marker");
        // Alerts arrive in the order they were raised, so any alert raised before the marker would
        // be read first.
        Assert.Equal("marker", (await NextAsync()).Description);
    }
}

public static class TestHosts
{
    /// <summary>
    /// Starts a service wired as its users wire the library: the alert publisher with the default
    /// enrichers and its background service, then the test's own services and pipeline.
    /// </summary>
    public static async Task<(IHost Host, RecordingSink Sink)> StartAsync(Action<IServiceCollection> services,
        Action<IApplicationBuilder> app)
    {
        var host = await new HostBuilder()
            .ConfigureWebHost(web => web
                .UseTestServer()
                .ConfigureServices(s =>
                {
                    // Enrichers reading the request, action and user need the HttpContextAccessor.
                    s.AddHttpContextAccessor();
                    s.AddTorvovexAlertPublisher(b => b.AddDefaultContextEnrichers());
                    s.AddTorvovexAlertPublisherBackgroundService();
                    // The test's services are registered after the library's, so they can add to
                    // or replace them.
                    services(s);
                })
                .Configure(app))
            .StartAsync();
        var sink = new RecordingSink();
        // Added after start, so it comes after any sinks the test configured.
        host.Services.GetRequiredService<AlertPublisherOptions>().Sinks.Add(sink);
        return (host, sink);
    }
}
