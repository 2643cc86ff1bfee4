using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Torvovex.SharedKernel.ErrorReporting.AlertSink;

namespace Torvovex.SharedKernel.ErrorReporting.Tests;

public class AlertPublisherTests
{
    private class FailingSink : IAlertSink
    {
        public Task SendAsync(SinkableAlert sinkableAlert, CancellationToken cancellationToken = default) =>
            throw new InvalidOperationException("Sink is down");
    }

    [Fact]
    public async Task RaisedAlertsReachTheSinksPastAFailingOne()
    {
        var (host, sink) = await TestHosts.StartAsync(_ => { }, _ => { });
        using var _ = host;
        host.Services.GetRequiredService<AlertPublisherOptions>().Sinks.Insert(0, new FailingSink());
        var publisher = host.Services.GetRequiredService<IAlertPublisherService>();
        var exception = new InvalidOperationException("Payment gateway down");

        publisher.RaiseSev2Alert(exception, "Booking failed", new Dictionary<string, object> { { "BookingId", 7 } });
        publisher.RaiseSev3Alert("Fare cache is stale");

        var sev2 = await sink.NextAsync();
        Assert.Equal(AlertSeverity.Sev2, sev2.Severity);
        Assert.Same(exception, sev2.Exception);
        Assert.Equal("Booking failed", sev2.Context["Description"]);
        Assert.Equal(7, sev2.Context["BookingId"]);
        var sev3 = await sink.NextAsync();
        Assert.Equal(AlertSeverity.Sev3, sev3.Severity);
        Assert.Equal("Fare cache is stale", sev3.Description);
    }

    [Fact]
    public async Task FullQueueDropsTheAlert()
    {
        using var services = new ServiceCollection().AddTorvovexAlertPublisher().BuildServiceProvider();
        services.GetRequiredService<AlertPublisherOptions>().PublishingQueueSize = 1;
        var publisher = services.GetRequiredService<IAlertPublisherService>();

        publisher.RaiseSev2Alert("first");
        publisher.RaiseSev2Alert("second");

        var queue = services.GetRequiredService<AlertsQueue>();
        Assert.Equal(1, queue.Size);
        Assert.Equal("first", (await queue.Dequeue(default)).Description);
    }
}
