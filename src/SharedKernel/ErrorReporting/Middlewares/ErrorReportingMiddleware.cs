/*
 * Wraps the rest of the pipeline and reports escaping exceptions as severity-2 alerts, then
 * rethrows each one so later handlers still see it. The alert service is resolved per request from
 * the provider passed to InvokeAsync.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Torvovex.SharedKernel.ErrorReporting;

namespace Torvovex.SharedKernel.ErrorReporting.Middlewares;

public class ErrorReportingMiddleware
{
    private readonly RequestDelegate _next;
    private readonly ILogger<ErrorReportingMiddleware> _logger;
    private readonly ErrorReportingOptions _options;

    public ErrorReportingMiddleware(
        RequestDelegate next,
        ILogger<ErrorReportingMiddleware> logger,
        ErrorReportingOptions options)
    {
        _next = next;
        _logger = logger;
        _options = options;
    }

    public async Task InvokeAsync(HttpContext context, IServiceProvider serviceProvider)
    {
        try
        {
            await _next(context);
        }
        catch (Exception ex)
        {
            // Ignored exceptions are rethrown without a report.
            if (IgnoreException(ex, context))
                throw;

            var alertService = serviceProvider.GetRequiredService<IAlertPublisherService>();
            ReportException(ex, alertService);
            // A bare throw keeps the original stack trace.
            throw;
        }
    }

    private void ReportException(Exception ex, IAlertPublisherService alertService)
    {
        try
        {
            alertService.RaiseSev2Alert(ex);
        }
        catch (Exception e)
        {
            _logger?.LogError(e, "Error in {ErrorReportingMiddleware} while trying to publish the exception alert", nameof(ErrorReportingMiddleware));
        }
    }
    
    /// <summary>
    /// An exception is ignored if its exact type is listed or if any filter returns false. Every
    /// filter must therefore return true for a report; with an empty list only the type check
    /// applies.
    /// </summary>
    private bool IgnoreException(Exception ex, HttpContext context) =>
        _options.ExceptionTypeFilters.Contains(ex.GetType()) ||
        _options.ExceptionFilters.Any(filter => !filter.Invoke(ex, context));
}
