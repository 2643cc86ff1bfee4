using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Torvovex.SharedKernel.ErrorReporting
{
    /// <summary>
    /// Serialized by name. Each value also keys TopicArns in the SNS sink configuration, so adding
    /// a severity means adding a topic for it there too.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum AlertSeverity
    {
        /// <summary>
        /// Sev2s automatically notify on-call SME.
        /// </summary>
        Sev2,
        /// <summary>
        /// Sev3s automatically notify maintainers of the services and lead technologist.
        /// </summary>
        Sev3
    }

    /// <summary>
    /// Entry point for raising alerts. The method name fixes the severity, and the overloads differ
    /// only in whether an exception is attached. Description and context are optional on every
    /// overload. When description is empty, the SNS subject falls back to the exception message.
    /// </summary>
    public interface IAlertPublisherService
    {
        /// <summary>
        /// Publish a Sev2 alert about specified exception.
        /// Sev2s automatically notify on-call SME.
        /// </summary>
        /// <param name="e">Exception information</param>
        /// <param name="description">Additional description related to the alert</param>
        /// <param name="ctx">Additional context as dictionary of string and object</param>
        void RaiseSev2Alert(System.Exception e, string description = null, IReadOnlyDictionary<string, object> ctx = null);

        /// <summary>
        /// Publish a Sev2 alert with the specified description.
        /// Sev2s automatically notify on-call SME.
        /// </summary>
        /// <param name="description">Additional description related to the alert</param>
        /// <param name="ctx">Additional context as dictionary of string and object</param>
        void RaiseSev2Alert(string description = null, IReadOnlyDictionary<string, object> ctx = null);

        /// <summary>
        /// Publish a Sev3 alert about specified exception.
        /// Sev3s automatically notify maintainers of the services and lead technologist.
        /// </summary>
        /// <param name="e">Exception information</param>
        /// <param name="description">Additional description related to the alert</param>
        /// <param name="ctx">Additional context as dictionary of string and object</param>
        void RaiseSev3Alert(System.Exception e, string description = null, IReadOnlyDictionary<string, object> ctx = null);

        /// <summary>
        /// Publish a Sev3 alert with the specified description.
        /// Sev3s automatically notify maintainers of the services and lead technologist.
        /// </summary>
        /// <param name="description">Additional description related to the alert</param>
        /// <param name="ctx">Additional context as dictionary of string and object</param>
        void RaiseSev3Alert(string description = null, IReadOnlyDictionary<string, object> ctx = null);
    }
}
