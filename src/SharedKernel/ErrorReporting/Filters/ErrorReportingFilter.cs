/*
 * MVC exception filter that raises a severity-2 alert for each exception whose exact type is not
 * listed in ExceptionTypeFilters, then lets the base handling run. A failure while publishing is
 * logged rather than thrown, so it never replaces the exception being handled.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;

namespace Torvovex.SharedKernel.ErrorReporting.Filters;

public class ErrorReportingFilter: ExceptionFilterAttribute
{
    private readonly IAlertPublisherService _alertService;
    private readonly ILogger<ErrorReportingFilter> _logger;
    private readonly ErrorReportingOptions _options;

    public ErrorReportingFilter(IAlertPublisherService alertService, ILogger<ErrorReportingFilter> logger, ErrorReportingOptions options)
    {
        _alertService = alertService;
        _logger = logger;
        _options = options;
    }
    
    public override async Task OnExceptionAsync(ExceptionContext context)
    {
        // The match is on the exact runtime type, so a subclass of a listed type is still
        // reported.
        if (!_options.ExceptionTypeFilters.Contains(context.Exception.GetType()))
            ReportException(context);
        
        await base.OnExceptionAsync(context);
    }

    private void ReportException(ExceptionContext context)
    {
        try
        {
            _alertService.RaiseSev2Alert(context.Exception);
        }
        catch (Exception e)
        {
            _logger?.LogError(e, "Error in {ErrorReportingFilter} while trying to publish the exception alert", nameof(ErrorReportingFilter));
        }
    }
}
