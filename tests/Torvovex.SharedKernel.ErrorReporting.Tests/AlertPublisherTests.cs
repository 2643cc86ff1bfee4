/*
 * Tests the publisher's path from raise to sink: alerts are queued, enriched by the registered
 * enrichers and passed to every sink by the background service that TestHosts starts. One test
 * puts a throwing sink and a throwing enricher ahead of the recording sink and expects both alerts
 * to arrive in order. The other builds the publisher with no background service, so nothing drains
 * the queue, and checks what a queue of size one keeps.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Torvovex.SharedKernel.ErrorReporting.AlertSink;
using Torvovex.SharedKernel.ErrorReporting.ContextEnricher;

namespace Torvovex.SharedKernel.ErrorReporting.Tests;

public class AlertPublisherTests
{
    private class FailingSink : IAlertSink
    {
        public Task SendAsync(SinkableAlert sinkableAlert, CancellationToken cancellationToken = default) =>
            throw new InvalidOperationException("Sink is down");
    }

    private class FailingEnricher : IAlertContextEnricher
    {
        public IEnumerable<AlertContextItem> EnrichContext(Alert alert)
        {
            // Yields one item before it throws, so the publisher hits the failure partway through
            // enumeration, after some context has already been produced.
            yield return new AlertContextItem("Partial", true);
            throw new InvalidOperationException("Enricher is down");
        }
    }

    [Fact]
    public async Task RaisedAlertsReachTheSinksPastAFailingSinkAndEnricher()
    {
        var (host, sink) = await TestHosts.StartAsync(_ => { }, _ => { });
        using var _ = host;
        var options = host.Services.GetRequiredService<AlertPublisherOptions>();
        // Inserting at index 0 runs the failing sink and enricher before the recording sink and
        // the default enrichers, so the alerts reach the recording sink only if the publisher
        // carries on past each failure; enrichers are given by type.
        options.Sinks.Insert(0, new FailingSink());
        options.ContextEnrichers.Insert(0, typeof(FailingEnricher));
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
        // Nothing dequeues here, so the queue has room for one alert; the second raise is expected
        // to be dropped, not to replace the first or throw.
        services.GetRequiredService<AlertPublisherOptions>().PublishingQueueSize = 1;
        var publisher = services.GetRequiredService<IAlertPublisherService>();

        publisher.RaiseSev2Alert("first");
        publisher.RaiseSev2Alert("second");

        var queue = services.GetRequiredService<AlertsQueue>();
        Assert.Equal(1, queue.Size);
        Assert.Equal("first", (await queue.Dequeue(default)).Description);
    }
}
