/*
 * Registers error-reporting options as a singleton, configured once by the caller's callback when
 * services are registered.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Torvovex.SharedKernel.ErrorReporting;

namespace Torvovex.SharedKernel;

public static class ErrorReportingServiceProviderExtensions
{
    public static IServiceCollection AddErrorReporting(this IServiceCollection services,
        Action<ErrorReportingOptions> configureOptions)
    {
        var options = new ErrorReportingOptions();
        configureOptions(options);
        services.AddSingleton(options);
        return services;
    }
}
