/*
 * Yields a "User" item from the X-User-ID and X-User-Email request headers. Nothing is yielded
 * when there is no current request or neither header is present; if only one is sent, the other
 * entry is null.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;

namespace Torvovex.SharedKernel.ErrorReporting.ContextEnricher;

public class UserHeaderBasedContextEnricher : IAlertContextEnricher
{
    private readonly IHttpContextAccessor _httpContextAccessor;

    public UserHeaderBasedContextEnricher(IHttpContextAccessor httpContextAccessor = null) => 
        _httpContextAccessor = httpContextAccessor;
    
    public IEnumerable<AlertContextItem> EnrichContext(Alert alert)
    {
        var headers = _httpContextAccessor?.HttpContext?.Request.Headers;

        if (headers is null)
            yield break;

        var userId = headers.TryGetValue("X-User-ID", out var id) ? id.ToString() : null;
        var userEmail = headers.TryGetValue("X-User-Email", out var email) ? email.ToString() : null;

        if (userId is null && userEmail is null)
            yield break;

        yield return new AlertContextItem("User", new Dictionary<string, object>()
        {
            { "Id", userId},
            { "Email", userEmail}
        });
    }
}
