/*
 * Captures the current request as a "Request" item: path, method, elapsed time, trace id, headers
 * and query string. Elapsed time comes from the execution-time feature that the performance
 * middleware installs; without that feature the entry is null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.AspNetCore.Http;

namespace Torvovex.SharedKernel.ErrorReporting.ContextEnricher;

public class HttpContextBasedAlertContextEnricher : IAlertContextEnricher
{
    /// <summary>
    /// These header names are left out of the report. They are compared case-insensitively, so
    /// "authorization" and "COOKIE" are dropped too.
    /// </summary>
    private readonly SortedSet<string> _headersToSanitize = new(StringComparer.OrdinalIgnoreCase)
    {
        "Authorization",
        "api-key",
        "Cookie"
    };
    private readonly IHttpContextAccessor _httpContextAccessor;

    public HttpContextBasedAlertContextEnricher(IHttpContextAccessor httpContextAccessor = null) => 
        _httpContextAccessor = httpContextAccessor;

    public IEnumerable<AlertContextItem> EnrichContext(Alert alert)
    {
        var httpContext = _httpContextAccessor?.HttpContext;

        if (httpContext is null)
            yield break;

        HttpRequest request = httpContext.Request;
        
        yield return new AlertContextItem("Request", new Dictionary<string, object>
        {
            { "Path", request.Path.Value},
            { "Method", request.Method},
            { "Elapsed", httpContext.GetRequestElapsedTime()?.TotalMilliseconds is double elapsed ? (long)Math.Ceiling(elapsed) : null },
            { "TraceId", Activity.Current?.TraceId.ToString()},
            { "Headers", GetHeaders(request)},
            { "QueryParameters", GetRequestParams(request)}
        });
    }

    /// <summary>
    /// A multi-valued key becomes one comma-joined string through StringValues.ToString, so
    /// ?a=1&amp;a=2 gives "1,2".
    /// </summary>
    private Dictionary<string, string> GetRequestParams(HttpRequest request) =>
        request.Query.ToDictionary(q => q.Key, q => q.Value.ToString());

    private Dictionary<string, string> GetHeaders(HttpRequest request) =>
        request.Headers
            .Where(header => !_headersToSanitize.Contains(header.Key))
            .ToDictionary(header => header.Key, header => header.Value.ToString());
}
