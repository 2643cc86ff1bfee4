/*
 * Registers alert publishing with dependency injection. AddTorvovexAlertPublisher builds the
 * options once and registers the options, queue, publisher and worker as singletons. The
 * background service is registered separately and depends on those registrations. The obsolete
 * methods forward to the current ones.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Torvovex.SharedKernel.ErrorReporting;

public static class AlertPublisherServiceProviderExtensions
{
    [Obsolete("Use AddTorvovexAlertPublisher instead")]
    public static IServiceCollection AddAlertPublisher(this IServiceCollection services,
        Action<AlertPublisherOptionsBuilder>? builderFn = null)
    {
        return services.AddTorvovexAlertPublisher(builderFn);
    }


    [Obsolete("Use AddTorvovexAlertPublisherBackgroundService instead")]
    public static IServiceCollection AddAlertPublisherBackgroundService(this IServiceCollection services)
    {
        return services.AddTorvovexAlertPublisherBackgroundService();
    }

    /// <summary>
    /// Adds the alert publishing service to the service collection.
    /// </summary>
    public static IServiceCollection AddTorvovexAlertPublisher(this IServiceCollection services,
        Action<AlertPublisherOptionsBuilder>? builderFn = null)
    {
        var builder = new AlertPublisherOptionsBuilder();
        // The builder callback runs once, at registration time, not per resolution.
        builderFn?.Invoke(builder);
        var opts = builder.Build();
        services.AddSingleton(opts);
        // One queue instance is shared, which is how the publisher's writes reach the worker's
        // reads.
        services.AddSingleton<AlertsQueue>();
        services.AddSingleton<IAlertPublisherService, AlertPublisherService>();
        services.AddSingleton<AlertPublisherWorker>();
        return services;
    }


    /// <summary>
    /// Adds the alert publisher background service to the service collection.
    /// </summary>
    public static IServiceCollection AddTorvovexAlertPublisherBackgroundService(this IServiceCollection services)
    {
        // The hosted service needs AlertPublisherWorker, so AddTorvovexAlertPublisher must also be
        // called.
        services.AddHostedService<AlertPublisherBackgroundService>();
        return services;
    }
}
