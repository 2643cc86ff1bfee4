/*
 * Contract for serializing any value into a string message body.
 */
namespace Torvovex.SharedKernel.ErrorReporting.AlertSink.AwsSns
{
    public interface IAwsSnsSerializer
    {
        string Serialize<T>(T obj);
    }
}
