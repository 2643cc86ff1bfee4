/*
 * Drains the alert queue and sends each alert to every configured sink in order. It logs the sink
 * setup once, then loops until cancellation. A failing sink is logged after a short pause, and the
 * remaining sinks still receive the alert.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Torvovex.SharedKernel.ErrorReporting.AlertSink;

namespace Torvovex.SharedKernel.ErrorReporting;

public class AlertPublisherWorker
{
    private readonly AlertPublisherOptions _options;
    private readonly AlertsQueue _queue;
    private readonly ILogger<AlertPublisherWorker>? _logger;

    public AlertPublisherWorker(AlertPublisherOptions options, AlertsQueue queue,
        ILogger<AlertPublisherWorker>? logger = null)
    {
        _options = options;
        _queue = queue;
        _logger = logger;
    }

    public async Task Execute(CancellationToken cancellationToken)
    {
        _logger?.LogInformation("AlertPublisher background service started");
        _logger?.LogInformation(@"AlertPublisher options: {@Options}",
            new
            {
                Sinks = string.Join(", ", _options.Sinks.Select(s => s.GetType().Name))
            });
        while (!cancellationToken.IsCancellationRequested)
        {
            // Waits until an alert is available. Cancellation makes this throw
            // OperationCanceledException, which ends Execute.
            var alert = await _queue.Dequeue(cancellationToken);

            foreach (var sink in _options.Sinks)
            {
                try
                {
                    var sinkableAlert = new SinkableAlert
                    {
                        Alert = alert
                    };

                    // Sinks are awaited one after another, so a slow sink delays the sinks after
                    // it and the next dequeue.
                    await sink.SendAsync(sinkableAlert, cancellationToken);
                }
                catch (Exception ex)
                {
                    // This pause uses the stopping token too, so a shutdown during a failure also
                    // ends the loop by throwing.
                    await Task.Delay(10, cancellationToken);
                    // Errors from logging itself are swallowed so they can't stop the loop.
                    try
                    {
                        _logger?.LogError(ex, "Error sending alert to sink {Sink}", sink.GetType().Name);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            }
        }
    }
}
