/*
 * Publishes alerts to Amazon SNS, with one topic per alert severity. The client is built once from
 * the configured key pair and region. Each send derives a subject from the alert and serializes
 * the alert's context as the message body, using the extractor and serializer read from the
 * configuration at that moment.
 */
using Amazon.Runtime;
using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Torvovex.SharedKernel.ErrorReporting.AlertSink.AwsSns
{
    public class AwsSnsAlertSink : IAlertSink
    {
        private readonly AwsSnsAlertSinkConfiguration _config;
        private readonly AmazonSimpleNotificationServiceClient _snsClient;

        private IAwsSnsSerializer Serializer => _config.Serializer;
        private IAwsSnsAlertSubjectExtractor SubjectExtractor => _config.SubjectExtractor;

        /// <summary>
        /// Matches ASCII control characters 0x00 to 0x1F and DEL (0x7F).
        /// </summary>
        private static readonly Regex SanitizeSubjectRegex = new Regex(
            @"[\u0000-\u001F\u007F]",
            RegexOptions.Compiled);

        public AwsSnsAlertSink(AwsSnsAlertSinkConfiguration config)
        {
            _config = config;
            _snsClient = GetSnsClient();
        }

        public async Task SendAsync(SinkableAlert sinkableAlert, CancellationToken cancellationToken = default)
        {
            string subject = SubjectExtractor.GetSubject(sinkableAlert.Alert);
            string body = Serializer.Serialize(sinkableAlert.Alert.Context);
            // The topic ARN is looked up with the dictionary indexer, so a severity with no entry
            // in TopicArns throws KeyNotFoundException before anything is published.
            PublishRequest publishRequest = new PublishRequest
            {
                Subject = SanitizeSubject(subject),
                Message = body,
                TopicArn = _config.TopicArns[sinkableAlert.Alert.Severity]
            };

            await _snsClient.PublishAsync(publishRequest, cancellationToken);
        }

        internal string SanitizeSubject(string subject)
        {
            subject = SanitizeSubjectRegex.Replace(subject, "");
            // Truncation runs after stripping, so removed characters don't count toward the
            // 100-character cap. For example, a 105-character subject with two tabs becomes 103
            // characters, then 100.
            return subject.Substring(0, Math.Min(100, subject.Length));
        }

        private AmazonSimpleNotificationServiceClient GetSnsClient()
        {
            return new AmazonSimpleNotificationServiceClient(
                new BasicAWSCredentials(_config.AccessKey, _config.SecretAccessKey),
                _config.Region.GetRegionEndpoint());
        }
    }
}
