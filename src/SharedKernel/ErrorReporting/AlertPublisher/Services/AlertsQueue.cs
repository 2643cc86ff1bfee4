using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Torvovex.SharedKernel.ErrorReporting;

public class AlertsQueue
{
    private readonly Channel<Alert> _anotherQueue;

    public AlertsQueue(AlertPublisherOptions options)
    {
        _anotherQueue = Channel.CreateBounded<Alert>(options.PublishingQueueSize);
    }

    public int Size => _anotherQueue.Reader.Count;

    public bool Enqueue(Alert alert)
    {
        return _anotherQueue.Writer.TryWrite(alert);
    }

    public ValueTask<Alert> Dequeue(CancellationToken ct)
    {
        return _anotherQueue.Reader.ReadAsync(ct);
    }
}
