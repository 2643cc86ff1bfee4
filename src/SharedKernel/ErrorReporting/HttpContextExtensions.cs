/*
 * Stores and reads error-reporting data in HttpContext.Features: elapsed time from the
 * execution-time feature, and action name and arguments from one shared feature. The getters
 * return null when their feature is absent; the setters create the shared feature on first use.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Torvovex.SharedKernel.ErrorReporting.Features;

namespace Torvovex.SharedKernel.ErrorReporting;

internal static class HttpContextExtensions
{
    public static TimeSpan? GetRequestElapsedTime(this HttpContext ctx)
        => ctx.Features.Get<IHttpRequestExecutionTimeFeature>()?.GetElapsed();

    public static string? GetActionName(this HttpContext ctx) 
        => ctx.Features.Get<IHttpRequestActionArgumentsFeature>()?.ActionName;

    public static void SetActionName(this HttpContext ctx, string? actionName) 
        => ctx.GetOrCreateActionArgumentsFeature().ActionName = actionName;

    public static IReadOnlyDictionary<string, object>? GetActionArguments(this HttpContext ctx) 
        => ctx.Features.Get<IHttpRequestActionArgumentsFeature>()?.ActionArguments;

    public static void SetActionArguments(this HttpContext ctx, IReadOnlyDictionary<string, object> actionArguments) 
        => ctx.GetOrCreateActionArgumentsFeature().ActionArguments = actionArguments;

    /// <summary>
    /// Reuses an existing feature so that setting the name after the arguments keeps both. Creating
    /// a new one each time would let Features.Set replace the earlier object and lose its value.
    /// </summary>
    private static IHttpRequestActionArgumentsFeature GetOrCreateActionArgumentsFeature(this HttpContext ctx)
    {
        var feature = ctx.Features.Get<IHttpRequestActionArgumentsFeature>();
        
        if (feature is null)
        {
            feature = new HttpRequestActionArgumentsFeature();
            ctx.Features.Set(feature);
        }

        return feature;
    }
}
