// Stand-in for Amazon SNS for local runs and tests. It answers the one call that the library makes,
// Publish (AWS query protocol: a form POST to / with Action, TopicArn, Subject and Message), for the
// topics listed in appsettings.json, and lists the messages it kept at GET /messages.
// Point the AWS SDK at it with AWS_ENDPOINT_URL_SNS=http://127.0.0.1:PORT.
using System.Collections.Concurrent;
using Sns;

SnsStandIn.Build(args).Run();

namespace Sns
{
    public record SnsMessage(string TopicArn, string Subject, string Message);

    public static class SnsStandIn
    {
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory
            });
            var topics = builder.Configuration.GetSection("Topics").Get<string[]>() ?? [];
            var messages = new ConcurrentQueue<SnsMessage>();
            var app = builder.Build();

            app.MapPost("/", async (HttpRequest request, ILogger<SnsMessage> logger) =>
            {
                var form = await request.ReadFormAsync();
                var requestId = Guid.NewGuid().ToString();
                var message = new SnsMessage(form["TopicArn"].ToString(), form["Subject"].ToString(), form["Message"].ToString());
                if (!topics.Contains(message.TopicArn))
                    return Results.Content(
                        "<ErrorResponse><Error><Type>Sender</Type><Code>NotFound</Code><Message>Topic does not exist</Message>" +
                        $"</Error><RequestId>{requestId}</RequestId></ErrorResponse>", "text/xml", statusCode: 404);

                messages.Enqueue(message);
                logger.LogInformation("Published to {TopicArn}\nSubject: {Subject}\n{Message}",
                    message.TopicArn, message.Subject, message.Message);
                return Results.Content(
                    "<PublishResponse xmlns=\"http://sns.amazonaws.com/doc/2010-03-31/\"><PublishResult>" +
                    $"<MessageId>{Guid.NewGuid()}</MessageId></PublishResult><ResponseMetadata>" +
                    $"<RequestId>{requestId}</RequestId></ResponseMetadata></PublishResponse>", "text/xml");
            });
            app.MapGet("/messages", () => messages.ToArray());
            return app;
        }
    }
}
