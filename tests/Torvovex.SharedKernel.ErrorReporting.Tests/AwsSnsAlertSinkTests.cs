/*
 * Runs the AWS SNS sink against the local SNS service from stubs/Sns and checks what lands on each
 * topic. SnsStandInFixture starts that service once for the class on a loopback port and points
 * the AWS SDK at it through AWS_ENDPOINT_URL_SNS. Each host test then starts its own publisher
 * with the default enrichers, the SNS sink and the background service, raises alerts and polls the
 * service's message list. The last tests call the subject extractor, the configuration validation
 * and the serializer directly, without a host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Sns;
using Torvovex.SharedKernel.ErrorReporting.AlertSink.AwsSns;
using Torvovex.SharedKernel.ErrorReporting.ContextEnricher;
using Torvovex.SharedKernel.ErrorReporting.Features;

namespace Torvovex.SharedKernel.ErrorReporting.Tests;

/// <summary>
/// The stand-in for Amazon SNS from stubs/Sns on a free loopback port, with the AWS SDK pointed at it.
/// </summary>
public sealed class SnsStandInFixture : IAsyncLifetime
{
    private WebApplication _app;
    private HttpClient _client;

    public async Task InitializeAsync()
    {
        // Port 0 lets the server choose a free port; the address it chose is known only after
        // StartAsync, so Urls is read after that call.
        _app = SnsStandIn.Build(["--urls", "http://127.0.0.1:0"]);
        await _app.StartAsync();
        _client = new HttpClient { BaseAddress = new Uri(_app.Urls.First()) };
        // The variable is set for the whole process, so every AWS SDK client created afterwards
        // sends its SNS calls to this server; it must be set before any publisher host starts.
        Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_SNS", _app.Urls.First());
    }

    public Task<SnsMessage[]> MessagesAsync() =>
        _client.GetFromJsonAsync<SnsMessage[]>("/messages", JsonSerializerOptions.Web);

    public async Task<SnsMessage> WaitForMessageAsync(Func<SnsMessage, bool> match)
    {
        // Polls every 100 ms, up to 100 times, which gives a message about ten seconds to arrive
        // before TimeoutException; the background service sends alerts after the raise has already
        // returned.
        for (var i = 0; i < 100; i++)
        {
            // Every test in the class shares one server and one message list, so messages are
            // matched by subject, not taken by position.
            if ((await MessagesAsync()).FirstOrDefault(match) is { } message)
                return message;
            await Task.Delay(100);
        }

        throw new TimeoutException("The message did not arrive at the SNS stand-in");
    }

    public async Task DisposeAsync() => await _app.DisposeAsync();
}

public class AwsSnsAlertSinkTests : IClassFixture<SnsStandInFixture>
{
    /// <summary>
    /// Each severity has its own topic ARN, so the topic a message lands on shows which severity
    /// mapping the sink used.
    /// </summary>
    private const string Sev2Topic = "arn:aws:sns:eu-west-1:000000000000:alerts-sev2";
    private const string Sev3Topic = "arn:aws:sns:eu-west-1:000000000000:alerts-sev3";

    private readonly SnsStandInFixture _sns;

    public AwsSnsAlertSinkTests(SnsStandInFixture sns) => _sns = sns;

    private static async Task<IHost> StartPublisherAsync(Action<AlertPublisherOptionsBuilder> builder)
    {
        // The application key names the application Bookings. The sink is expected to put that
        // name in the subject, after the severity, and in the message body as ApplicationName.
        var host = await new HostBuilder()
            .ConfigureHostConfiguration(c => c.AddInMemoryCollection(
                new Dictionary<string, string> { { HostDefaults.ApplicationKey, "Bookings" } }))
            .ConfigureServices(s => s
                .AddTorvovexAlertPublisher(b => builder(b.AddDefaultContextEnrichers()))
                .AddTorvovexAlertPublisherBackgroundService())
            .StartAsync();
        return host;
    }

    /// <summary>
    /// Maps both Sev2 and Sev3 to topics. Passing a different sev2Topic lets a test send Sev2
    /// alerts to a topic that the server does not know.
    /// </summary>
    private static void Configure(AwsSnsAlertSinkConfiguration config, string sev2Topic = Sev2Topic)
    {
        config.AccessKey = "access-key";
        config.SecretAccessKey = "secret-access-key";
        config.Region = AwsRegion.EUWest1;
        config.TopicArns = new() { { AlertSeverity.Sev2, sev2Topic }, { AlertSeverity.Sev3, Sev3Topic } };
    }

    [Fact]
    public async Task AlertsArriveOnTheTopicOfTheirSeverity()
    {
        using var host = await StartPublisherAsync(b => b.AddAwsSnsSink(c => Configure(c)));
        var publisher = host.Services.GetRequiredService<IAlertPublisherService>();

        publisher.RaiseSev2Alert(new InvalidOperationException("Payment gateway down"));
        publisher.RaiseSev3Alert("Fare cache is stale", new Dictionary<string, object> { { "Cache", "fares" } });

        // With no description, the subject is the severity and application in brackets followed by
        // the exception message.
        var sev2 = await _sns.WaitForMessageAsync(m => m.Subject == "[Sev2][Bookings] Payment gateway down");
        Assert.Equal(Sev2Topic, sev2.TopicArn);
        // The body is expected to be indented JSON with "\n" line breaks, which this prefix check
        // pins down before the body is parsed.
        Assert.StartsWith("{\n  \"", sev2.Message);
        var body = JsonDocument.Parse(sev2.Message).RootElement;
        Assert.Equal("Payment gateway down", body.GetProperty("Exception").GetProperty("Message").GetString());
        Assert.Equal("Bookings", body.GetProperty("ApplicationName").GetString());
        var sev3 = await _sns.WaitForMessageAsync(m => m.Subject == "[Sev3][Bookings] Fare cache is stale");
        Assert.Equal(Sev3Topic, sev3.TopicArn);
        Assert.Equal("fares", JsonDocument.Parse(sev3.Message).RootElement.GetProperty("Cache").GetString());
    }

    [Fact]
    public async Task SinkBoundFromSettingsKeepsTheDefaultSerializerAndSubjectExtractor()
    {
        var settings = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            { "AwsSns:AccessKey", "access-key" },
            { "AwsSns:SecretAccessKey", "secret-access-key" },
            { "AwsSns:Region", "EUWest1" },
            { "AwsSns:TopicArns:Sev2", Sev2Topic },
            { "AwsSns:TopicArns:Sev3", Sev3Topic }
        }).Build();
        // The region binds from the enum name "EUWest1". Binding sets only the keys, region and
        // topics, so the sink must fill in its default serializer and subject extractor itself, or
        // the subject and Description checks below fail.
        using var host = await StartPublisherAsync(b =>
            b.AddAwsSnsSink(settings.GetSection("AwsSns").Get<AwsSnsAlertSinkConfiguration>()));

        host.Services.GetRequiredService<IAlertPublisherService>().RaiseSev2Alert("Seat map is empty");

        var message = await _sns.WaitForMessageAsync(m => m.Subject == "[Sev2][Bookings] Seat map is empty");
        Assert.Equal(Sev2Topic, message.TopicArn);
        Assert.Equal("Seat map is empty", JsonDocument.Parse(message.Message).RootElement.GetProperty("Description").GetString());
    }

    [Fact]
    public async Task SubjectLosesControlCharactersAndIsCutTo100Characters()
    {
        using var host = await StartPublisherAsync(b => b.AddAwsSnsSink(c => Configure(c)));
        // CR, LF and tab are expected to be removed, not turned into spaces, giving
        // "Refundqueuestuck". The 17-character prefix plus 17 characters of text plus 200 x's
        // makes 234 characters, and the subject keeps the first 100.
        var description = "Refund\r\nqueue\tstuck " + new string('x', 200);

        host.Services.GetRequiredService<IAlertPublisherService>().RaiseSev3Alert(description);

        var message = await _sns.WaitForMessageAsync(m => m.Subject.StartsWith("[Sev3][Bookings] Refundqueuestuck "));
        Assert.Equal(("[Sev3][Bookings] Refundqueuestuck " + new string('x', 200))[..100], message.Subject);
    }

    [Fact]
    public async Task UnknownTopicDoesNotStopTheNextAlert()
    {
        // The server answers a publish to this Sev2 topic with a 404 NotFound error. The Sev3
        // alert raised after it must still arrive, which shows that a failed publish does not stop
        // the background service.
        using var host = await StartPublisherAsync(b => b.AddAwsSnsSink(c => Configure(c, "arn:aws:sns:eu-west-1:000000000000:missing")));
        var publisher = host.Services.GetRequiredService<IAlertPublisherService>();

        publisher.RaiseSev2Alert("Lost on a missing topic");
        publisher.RaiseSev3Alert("Arrives after the missing topic");

        await _sns.WaitForMessageAsync(m => m.Subject == "[Sev3][Bookings] Arrives after the missing topic");
        // The server records only messages for known topics, so the failed Sev2 publish must leave
        // no trace in the list.
        Assert.DoesNotContain(await _sns.MessagesAsync(), m => m.Subject.Contains("Lost on a missing topic"));
    }

    [Fact]
    public void SubjectNamesSeverityApplicationAndRequest()
    {
        var extractor = new AwsSnsAlertSubjectExtractor();
        var context = new Dictionary<string, object>
        {
            { "ApplicationName", "Bookings" },
            { "Request", new Dictionary<string, object> { { "Path", "/bookings" }, { "Method", "post" } } }
        };

        // The method is upper-cased and placed, together with the path, between the bracketed
        // prefix and the description.
        Assert.Equal("[Sev2][Bookings] POST /bookings Booking failed",
            extractor.GetSubject(new Alert { Severity = AlertSeverity.Sev2, Description = "Booking failed", Context = context }));
        // With no ApplicationName in the context the second brackets stay empty, and with no
        // description the exception message fills that place.
        Assert.Equal("[Sev3][] Payment gateway down",
            extractor.GetSubject(new Alert { Severity = AlertSeverity.Sev3, Exception = new Exception("Payment gateway down") }));
    }

    [Fact]
    public void MissingSettingsThrowValidationException()
    {
        // Validation runs when the sink is added, not when an alert is sent: both a null access
        // key and a configuration with no topic ARNs throw.
        var builder = new AlertPublisherOptionsBuilder();

        Assert.Throws<ValidationException>(() => builder.AddAwsSnsSink(c =>
        {
            Configure(c);
            c.AccessKey = null;
        }));
        Assert.Throws<ValidationException>(() => builder.AddAwsSnsSink(new AwsSnsAlertSinkConfiguration
        {
            AccessKey = "access-key", SecretAccessKey = "secret-access-key", Region = AwsRegion.EUWest1
        }));
    }

    private class Unserializable
    {
        /// <summary>
        /// Reading Value throws, so serializing an argument of this type fails.
        /// </summary>
        public string Value => throw new InvalidOperationException("Cannot read the value");
    }

    private class Search
    {
        public string From { get; set; }
        public CancellationToken Cancellation { get; set; }
    }

    [Fact]
    public void SerializerLeavesOutCancellationTokensAndMarksUnserializableArguments()
    {
        var httpContext = new DefaultHttpContext();
        // Sets by hand the feature that the enrichment filter fills, so the action enricher can
        // run on a bare HttpContext without MVC.
        httpContext.Features.Set<IHttpRequestActionArgumentsFeature>(new HttpRequestActionArgumentsFeature
        {
            ActionName = "Refund",
            ActionArguments = new Dictionary<string, object> { { "booking", new Unserializable() } }
        });
        var context = new ActionInformationContextEnricher(new HttpContextAccessor { HttpContext = httpContext })
            .EnrichContext(new Alert())
            .ToDictionary(item => item.ContextKey, item => item.Value);
        // Added after enrichment, this value checks that the serializer leaves out
        // CancellationToken properties but keeps the others.
        context["Search"] = new Search { From = "LHR", Cancellation = new CancellationTokenSource().Token };

        var body = JsonDocument.Parse(new AwsSnsSerializer().Serialize(context)).RootElement;

        Assert.Equal("Refund", body.GetProperty("Action").GetProperty("Name").GetString());
        // When the arguments cannot be serialized, the serializer is expected to write a
        // $__SERDE_ERROR property in their place instead of failing the whole message.
        Assert.True(body.GetProperty("Action").GetProperty("Arguments").TryGetProperty("$__SERDE_ERROR", out _));
        Assert.Equal("LHR", body.GetProperty("Search").GetProperty("From").GetString());
        Assert.False(body.GetProperty("Search").TryGetProperty("Cancellation", out _));
    }
}
