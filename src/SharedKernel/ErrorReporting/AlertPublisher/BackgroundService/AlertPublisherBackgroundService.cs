/*
 * Runs the alert publishing loop as a hosted service. ExecuteAsync hands the host's stopping token
 * to the shared worker, which keeps running until cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;

namespace Torvovex.SharedKernel.ErrorReporting;

public class AlertPublisherBackgroundService : BackgroundService
{
    private readonly AlertPublisherWorker _worker;


    public AlertPublisherBackgroundService(AlertPublisherWorker worker)
    {
        _worker = worker;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Yielding first makes ExecuteAsync return to the host at once, so the worker's
        // synchronous start doesn't hold up host startup.
        await Task.Yield();
        await _worker.Execute(stoppingToken);
    }
}
