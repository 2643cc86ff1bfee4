/*
 * Contract for a destination that delivers a wrapped alert asynchronously, with optional
 * cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Torvovex.SharedKernel.ErrorReporting.AlertSink
{
    public interface IAlertSink
    {
        Task SendAsync(SinkableAlert sinkableAlert, CancellationToken cancellationToken = default);
    }
}
