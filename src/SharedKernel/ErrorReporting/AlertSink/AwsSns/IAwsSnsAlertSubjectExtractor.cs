/*
 * Contract for turning an alert into an SNS message subject line.
 */
namespace Torvovex.SharedKernel.ErrorReporting.AlertSink.AwsSns
{
    public interface IAwsSnsAlertSubjectExtractor
    {
        string GetSubject(Alert alert);
    }
}
