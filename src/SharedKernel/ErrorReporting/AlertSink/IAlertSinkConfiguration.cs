/*
 * Empty marker interface shared by alert sink configuration types.
 */
namespace Torvovex.SharedKernel.ErrorReporting.AlertSink
{
    public interface IAlertSinkConfiguration
    {
    }
}
