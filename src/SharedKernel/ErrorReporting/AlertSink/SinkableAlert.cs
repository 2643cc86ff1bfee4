/*
 * Wraps the Alert handed to an IAlertSink. Alert is null until it is assigned.
 */
namespace Torvovex.SharedKernel.ErrorReporting.AlertSink
{
    public class SinkableAlert
    {
        public Alert Alert { get; set; } = null;
    }
}
