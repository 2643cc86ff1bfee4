/*
 * Holds what the SNS alert sink needs: credentials, a region, a topic ARN per severity, and the
 * serializer and subject extractor called on each send.
 */
using System.Collections.Generic;

namespace Torvovex.SharedKernel.ErrorReporting.AlertSink.AwsSns
{
    public record AwsSnsAlertSinkConfiguration : IAlertSinkConfiguration
    {
        public string? AccessKey { get; set; }
        public string? SecretAccessKey { get; set; }
        public AwsRegion Region { get; set; }
        public Dictionary<AlertSeverity, string>? TopicArns { get; set; }
        public IAwsSnsSerializer? Serializer { get; set; }
        public IAwsSnsAlertSubjectExtractor? SubjectExtractor { get; set; }
    }
}
