/*
 * Collects alert publishing options fluently and returns them through Build. Each sink overload
 * fills in a default serializer and subject extractor and validates the configuration before
 * adding the sink. Validation throws, so a bad sink fails at registration time.
 */
using System;
using FluentValidation;
using Torvovex.SharedKernel.ErrorReporting.AlertSink.AwsSns;
using Torvovex.SharedKernel.ErrorReporting.ContextEnricher;

namespace Torvovex.SharedKernel.ErrorReporting;

public class AlertPublisherOptionsBuilder
{
    private readonly AlertPublisherOptions _options = new();

    public AlertPublisherOptionsBuilder AddAwsSnsSink(Action<AwsSnsAlertSinkConfiguration> configureOptions)
    {
        // Defaults are set before the callback runs, so the caller can override the serializer or
        // extractor.
        var config = new AwsSnsAlertSinkConfiguration
        {
            Serializer = new AwsSnsSerializer(),
            SubjectExtractor = new AwsSnsAlertSubjectExtractor()
        };
        configureOptions(config);
        // Validation runs after the callback, so it checks the values the caller actually set.
        new AwsSnsAlertSinkConfigurationValidator().ValidateAndThrow(config);
        _options.Sinks.Add(new AwsSnsAlertSink(config));
        return this;
    }

    public AlertPublisherOptionsBuilder AddAwsSnsSink(AwsSnsAlertSinkConfiguration sinkConfig)
    {
        // A null configuration adds no sink and raises no error.
        if (sinkConfig == null) return this;
        // The sink gets a copy rather than the caller's record. TopicArns is rebuilt as a new
        // collection, and null becomes an empty one. Missing serializer or extractor values fall
        // back to the defaults.
        var config = sinkConfig with
        {
            TopicArns = sinkConfig.TopicArns != null
                ? new(sinkConfig.TopicArns)
                : new(),
            Serializer = sinkConfig.Serializer ?? new AwsSnsSerializer(),
            SubjectExtractor = sinkConfig.SubjectExtractor ?? new AwsSnsAlertSubjectExtractor()
        };
        new AwsSnsAlertSinkConfigurationValidator().ValidateAndThrow(config);
        _options.Sinks.Add(new AwsSnsAlertSink(config));
        return this;
    }


    /// <summary>
    /// Order matters here. Enricher output is merged in this order, and a later enricher overwrites
    /// an earlier one's value for the same context key.
    /// </summary>
    public AlertPublisherOptionsBuilder AddDefaultContextEnrichers()
    {
        AddContextEnricher<DescriptionBasedEnricher>();
        AddContextEnricher<ExceptionBasedContextEnricher>();
        AddContextEnricher<HttpContextBasedAlertContextEnricher>();
        AddContextEnricher<ActionInformationContextEnricher>();
        AddContextEnricher<UserHeaderBasedContextEnricher>();
        AddContextEnricher<UserIdentityBasedContextEnricher>();
        AddContextEnricher<EnvironmentBasedContextEnricher>();

        return this;
    }

    private AlertPublisherOptionsBuilder
        AddContextEnricher<T>() where T : IAlertContextEnricher
    {
        // Duplicates aren't filtered, so calling AddDefaultContextEnrichers twice runs each
        // enricher twice per alert.
        _options.ContextEnrichers.Add(typeof(T));
        return this;
    }


    public AlertPublisherOptions Build()
    {
        // Returns the same instance every time, so later builder calls still change options that
        // were already built.
        return _options;
    }
}
