/*
 * Wraps a bounded channel as the hand-off between alert raisers and the publishing worker. Its
 * capacity comes from PublishingQueueSize.
 */
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Torvovex.SharedKernel.ErrorReporting;

public class AlertsQueue
{
    private readonly Channel<Alert> _channel;

    public AlertsQueue(AlertPublisherOptions options)
    {
        _channel = Channel.CreateBounded<Alert>(options.PublishingQueueSize);
    }

    public int Size => _channel.Reader.Count;

    public bool Enqueue(Alert alert)
    {
        // TryWrite doesn't wait for space; it returns false while the channel is at capacity.
        return _channel.Writer.TryWrite(alert);
    }

    public ValueTask<Alert> Dequeue(CancellationToken ct)
    {
        return _channel.Reader.ReadAsync(ct);
    }
}
