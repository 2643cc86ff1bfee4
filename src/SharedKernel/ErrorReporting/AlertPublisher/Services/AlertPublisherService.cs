/*
 * Turns Sev2/Sev3 calls into Alert records and enqueues them for the background worker without
 * blocking the caller. Each raise builds a context dictionary: every registered enricher type is
 * instantiated (through DI when a provider is given), its items are merged in registration order,
 * and then the caller's context is laid on top. The alert is logged and written to the shared
 * bounded queue. A full queue drops the alert with a warning. Failures are logged and never thrown
 * back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Torvovex.SharedKernel.ErrorReporting.ContextEnricher;

namespace Torvovex.SharedKernel.ErrorReporting;

public class AlertPublisherService : IAlertPublisherService
{
    private AlertPublisherOptions _options;
    private readonly AlertsQueue _queue;
    private readonly IServiceProvider? _serviceProvider;
    private readonly ILogger<AlertPublisherService>? _logger;

    public AlertPublisherService(AlertPublisherOptions options, AlertsQueue alertsQueue,
        IServiceProvider serviceProvider = null,
        ILogger<AlertPublisherService> logger = null)
    {
        _options = options;
        _serviceProvider = serviceProvider;
        _logger = logger;
        _queue = alertsQueue;
    }

    public void RaiseSev2Alert(Exception exception, string? description = null,
        IReadOnlyDictionary<string, object>? ctx = null)
    {
        RaiseAlert(AlertSeverity.Sev2, description, ctx, exception);
    }

    public void RaiseSev2Alert(string? description = null, IReadOnlyDictionary<string, object>? ctx = null)
    {
        RaiseAlert(AlertSeverity.Sev2, description, ctx);
    }

    public void RaiseSev3Alert(Exception exception, string? description = null,
        IReadOnlyDictionary<string, object>? ctx = null)
    {
        RaiseAlert(AlertSeverity.Sev3, description, ctx, exception);
    }

    public void RaiseSev3Alert(string? description = null, IReadOnlyDictionary<string, object>? ctx = null)
    {
        RaiseAlert(AlertSeverity.Sev3, description, ctx);
    }

    /// <summary>
    /// Every failure is caught and logged, so raising an alert never throws into the calling code.
    /// </summary>
    private void RaiseAlert(AlertSeverity severity, string? description = null,
        IReadOnlyDictionary<string, object>? additionalContext = null,
        Exception? exception = null)
    {
        try
        {
            var alert = new Alert
            {
                Severity = severity,
                Description = description,
                Context = additionalContext,
                Exception = exception
            };

            // enrichers can potentially fail
            var contextedAlert = alert with { Context = CreateContext(alert, additionalContext) };

            // The log entry carries the caller's context only, not the enriched context that goes
            // to the queue.
            LogAlert(exception, severity, alert, additionalContext);

            // Enqueue doesn't wait. When the queue is at capacity it returns false and this alert
            // is lost.
            if (!_queue.Enqueue(contextedAlert))
            {
                _logger?.LogWarning("Alert queue is full, alert not enqueued: {Alert}", alert);
            }
        }
        catch (Exception e)
        {
            _logger?.LogError(e, "Failed to raise alert: {Reason}", e.Message);
        }
    }

    private void LogAlert(Exception? exception, AlertSeverity severity, Alert alert,
        IReadOnlyDictionary<string, object>? additionalContext)
    {
        if (exception != null)
        {
            _logger?.LogError(exception, "Raising alert {AlertSeverity} {Alert} {AlertContext}",
                severity, alert, additionalContext);
        }
        else
        {
            _logger?.LogError("Raising alert {AlertSeverity} {Alert} {AlertContext}",
                severity, alert, additionalContext);
        }
    }


    private Dictionary<string, object> CreateContext(Alert alert,
        IReadOnlyDictionary<string, object>? additionalContext)
    {
        // Enricher items go in first and caller context is merged over them, so the caller wins on
        // key clashes. For example, if an enricher sets "UserId"="a" and the caller passes
        // "UserId"="b", the result is "b".
        var ctx = DeriveEnricherContext(alert, new Dictionary<string, object>());
        return MergeDict(ctx, additionalContext);
    }

    private Dictionary<string, object> DeriveEnricherContext(Alert alert,
        Dictionary<string, object> context)
    {
        // Folds all enricher types into one dictionary. The indexer assignment means a later
        // enricher replaces an earlier one's value for the same key rather than throwing.
        return _options.ContextEnrichers.Aggregate(context, (acc, enricherType) =>
        {
            foreach (var item in RunEnricher(alert, enricherType))
            {
                acc[item.ContextKey] = item.Value;
            }

            return acc;
        });
    }


    private IEnumerable<AlertContextItem> RunEnricher(Alert alert,
        Type enricherType)
    {
        var enricher = InstantiateEnricher(enricherType);
        // An enricher that couldn't be created adds nothing; the other enrichers still run.
        if (enricher == null) return Array.Empty<AlertContextItem>();
        try
        {
            // ToList forces the enumeration inside this try, so exceptions from lazily yielded
            // items are caught here too.
            return enricher.EnrichContext(alert).ToList();
        }
        catch (Exception e)
        {
            _logger?.LogError(e, "Failed to run context enricher: {Reason}", e.Message);
            return Array.Empty<AlertContextItem>();
        }
    }

    private IAlertContextEnricher InstantiateEnricher(Type enricherType)
    {
        try
        {
            // A new enricher is created for each alert. With a provider, its constructor can take
            // registered services; without one, it needs a public parameterless constructor.
            if (_serviceProvider != null)
                return (IAlertContextEnricher)ActivatorUtilities.CreateInstance(_serviceProvider, enricherType);

            return (IAlertContextEnricher)Activator.CreateInstance(enricherType);
        }
        catch (Exception e)
        {
            _logger?.LogError(e, "Failed to instantiate enricher {Enricher}: {Reason}",
                enricherType.Name, e.Message);
            return null;
        }
    }

    private static Dictionary<K, V> MergeDict<K, V>(Dictionary<K, V> receiver,
        IReadOnlyDictionary<K, V> source) where K : notnull
    {
        // A null caller context leaves the enricher output unchanged.
        if (source == null) return receiver;
        foreach (var kvp in source) receiver[kvp.Key] = kvp.Value;
        return receiver;
    }
}
