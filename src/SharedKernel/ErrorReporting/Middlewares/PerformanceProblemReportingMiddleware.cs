/*
 * Times each request and raises a severity-3 alert when it runs longer than the configured
 * threshold. The execution-time feature is installed before the next stage runs, so the request
 * enricher sees the same timer during the request. The check runs only after the rest of the
 * pipeline returns; if the pipeline throws, the exception propagates and no check is made.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Torvovex.SharedKernel.ErrorReporting.Features;

namespace Torvovex.SharedKernel.ErrorReporting.Middlewares;

public class PerformanceProblemReportingMiddleware
{
    private readonly RequestDelegate _next;
    private readonly IAlertPublisherService _alertService;
    private readonly PerformanceProblemReportingOptions _options;
    private readonly ILogger<PerformanceProblemReportingMiddleware> _logger;

    public PerformanceProblemReportingMiddleware(
        RequestDelegate next,
        IAlertPublisherService alertService,
        PerformanceProblemReportingOptions options,
        ILogger<PerformanceProblemReportingMiddleware> logger)
    {
        _next = next;
        _alertService = alertService;
        _options = options;
        _logger = logger;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        var executionTimeFeature = CreateRequestExecutionTimeFeature(context);
        
        // This call sits outside the try, so downstream exceptions pass through unchanged.
        await _next(context);

        try
        {
            if (executionTimeFeature is null)
                return;

            var responseTime = executionTimeFeature.GetElapsed();

            // A filter returning false suppresses the alert, and a null list counts as no filters.
            if (_options.PerformanceFilters?.Any(f => !f(responseTime, context)) ?? false)
                return;
            
            // The comparison is strict: with the 25000 default, exactly 25000 ms is not reported,
            // but 25000.4 ms rounds up to 25001 and is.
            if (responseTime.TotalMilliseconds > _options.RequestTresholdInMilliseconds)
            {
                _alertService.RaiseSev3Alert(
                    $"Request took longer than {_options.RequestTresholdInMilliseconds} ms",
                    new Dictionary<string, object>()
                    {
                        {"MaximumResponseTimeInMilliseconds", _options.RequestTresholdInMilliseconds}
                    });
            }
        }
        catch (System.Exception e)
        {
            // Failures while checking or publishing are only logged, so the already completed
            // response is not affected.
            _logger?.LogError(e, "Error in {PerformanceErrorReportingMiddleware} while trying to publish the performance error alert", nameof(PerformanceProblemReportingMiddleware));
        }
    }

    /// <summary>
    /// Returns null on failure, which makes InvokeAsync skip the check after the request.
    /// </summary>
    private IHttpRequestExecutionTimeFeature? CreateRequestExecutionTimeFeature(HttpContext context)
    {
        try
        {
            var feature = new HttpRequestExecutionTimeFeature();
            context.Features.Set<IHttpRequestExecutionTimeFeature>(feature);
            return feature;
        }
        catch (System.Exception e)
        {
            _logger?.LogError(e, "Couldn't create HttpRequestExecutionTimeFeature");
            return null;
        }
    }
}
