/*
 * Adds the error-reporting and performance-reporting middlewares to the ASP.NET Core pipeline. The
 * obsolete names forward to the Torvovex-prefixed methods.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Torvovex.SharedKernel.ErrorReporting.Middlewares;

namespace Torvovex.SharedKernel.ErrorReporting;

public static class ApplicationBuilderExtensions
{
    [Obsolete("UseTorvovexPerformanceProblemReporting instead.")]
    public static IApplicationBuilder UsePerformanceProblemReporting(this IApplicationBuilder app,
        Action<PerformanceProblemReportingOptions>? configureOptions = null)
    {
        return app.UseTorvovexPerformanceProblemReporting(configureOptions);
    }

    [Obsolete("UseTorvovexErrorReporting instead.")]
    public static IApplicationBuilder UseErrorReporting(this IApplicationBuilder app)
    {
        return app.UseTorvovexErrorReporting();
    }

    #region New functions

    public static IApplicationBuilder UseTorvovexPerformanceProblemReporting(this IApplicationBuilder app,
        Action<PerformanceProblemReportingOptions>? configureOptions = null)
    {
        // Options are configured once when the pipeline is built and passed to the middleware as a
        // constructor argument.
        var options = new PerformanceProblemReportingOptions();
        configureOptions?.Invoke(options);
        // One options instance is passed to the middleware when the pipeline is built, and every
        // request uses it.
        return app.UseMiddleware<PerformanceProblemReportingMiddleware>(options);
    }

    public static IApplicationBuilder UseTorvovexErrorReporting(this IApplicationBuilder app)
    {
        return app.UseMiddleware<ErrorReportingMiddleware>();
    }

    #endregion
}
